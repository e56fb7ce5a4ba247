/*
 * Holds calibration data for every route as a tree: a WorkingDataSet owns one WorkingTable per
 * route, and each table has a WorkingHeader plus one WorkingData per frequency. The header and
 * each WorkingData hold one item for each CmaCalibrationReferenceType value. Selection is kept at
 * each level: SelectedItem on the set, SelectedItem on the header and on each WorkingData, and
 * SelectedData on a table. A measurement result is merged into the selected table and into every
 * table linked to it through RouteMapping.Link. Before merging, a route must be selected with
 * SelectItem and a reference type with SelectReference, because Merge reads both selections. After
 * merging, Fails lists each frequency and reference whose merged value contained NaN.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class WorkingDataSet
    {
        private readonly IList<WorkingTable> items;
        private WorkingTable selectedItem;
        
        /// <summary>
        /// The Select is deferred, so each WorkingTable enumerating data creates its own DataEntry
        /// objects. Every route therefore starts from the same reference values but with separate
        /// instances. The freqs sequence is enumerated once per route in RouteMapping.Routes.
        /// </summary>
        public WorkingDataSet(CmaCalibrationReferenceEntry refs, IEnumerable<double> freqs)
        {
            var data = Verify.NotNull(freqs).Select(f => new DataEntry(f, refs.Open, refs.Short, refs.Load));
            items = RouteMapping.Routes.Select<RouteEntry, WorkingTable>(route => new WorkingTable(route, data)).ToArray();
        }

        /// <summary>
        /// Rebuilds the set from existing route/data pairs. The routes come from the input, not
        /// from RouteMapping.Routes.
        /// </summary>
        public WorkingDataSet(IEnumerable<KeyValuePair<RouteEntry, IList<DataEntry>>> items)
        {
            this.items = Verify.NotNull(items).Select<KeyValuePair<RouteEntry, IList<DataEntry>>, WorkingTable>(kvp => new WorkingTable(kvp.Key, kvp.Value)).ToArray();        
        }
        
        public IList<WorkingTable> Items
        {
            get
            {
                return items;
            }
        }

        public WorkingTable SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
            }
        }

        public void UnselectItem()
        {
            SelectedItem = null;        
        }

        public void SelectItem(RouteEntry route)
        {
            SelectedItem = QueryItem(route);   
        }

        /// <summary>
        /// Sets the selected reference type on every table's header and on every frequency entry.
        /// WorkingTable.Merge relies on the header part of this selection.
        /// </summary>
        public void SelectReference(CmaCalibrationReferenceType type)
        {
            foreach (var item in Items)
            {
                item.SelectReference(type);    
            }
        }

        /// <summary>
        /// Matches tables with RouteEntry.Equals. Single throws InvalidOperationException when no
        /// table, or more than one table, has the route.
        /// </summary>
        public WorkingTable QueryItem(RouteEntry route)
        {
            return Items.Single(item => item.Route.Equals(route));
        }

        public WorkingTable QueryItem(int id)
        {
            return QueryItem(RouteMapping.Map[id]);
        }

        /// <summary>
        /// Throws NullReferenceException unless SelectItem has been called first. The selected
        /// table merges first. Then, for each Link entry whose value is the selected route's id,
        /// the table with that entry's key id receives the same result.
        /// </summary>
        public void Merge(DataMeasurementResult result)
        {
            SelectedItem.Merge(result);

            var id = SelectedItem.Route.GetId();
            var linked = RouteMapping.Link.Where(kvp => kvp.Value == id).Select(kvp => kvp.Key);
            foreach (var linkedId in linked)
            {
                var item = QueryItem(linkedId);
                item.Merge(result);
            }
        }

        /// <summary>
        /// Built lazily with yield, so the strings reflect the state at the time of enumeration. An
        /// item whose Status is still null, meaning it was never merged, is not listed.
        /// </summary>
        public IEnumerable<string> Fails
        {
            get
            {
                foreach (var table in Items) 
                {
                    foreach (var data in table.Data)
                    {
                        foreach (var item in data.Items)
                        {
                            if (item.Status == false)
                            {
                                // Id is right-aligned in 2 characters, the type is upper-cased and
                                // left-aligned in 5, and the frequency is right-aligned in 8. For
                                // example, id 3, Open and 1000 give " 3: <route text> OPEN
                                // 1000 Hz".
                                yield return String.Format("{0,2}: {1} {2,-5} {3,8} Hz", table.Route.GetId(), table.Route, item.Type.ToString().ToUpper(), data.Frequency);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// One route's data: a header that records the latest result per reference type, and an array
    /// of per-frequency entries fixed at construction.
    /// </summary>
    public class WorkingTable
    {
        private readonly WorkingHeader header;
        private readonly IList<WorkingData> data;
        private WorkingData selectedData;

        public WorkingTable(RouteEntry route, IEnumerable<DataEntry> data)
        {
            header = new WorkingHeader(Verify.NotNull(route));
            this.data = Verify.NotNull(data).Select<DataEntry, WorkingData>(d => new WorkingData(d)).ToArray();
        }

        public RouteEntry Route
        {
            get
            {
                return header.Route;
            }
        }

        public WorkingHeader Header
        {
            get
            {
                return header;
            }
        }

        public IList<WorkingData> Data
        {
            get
            {
                return data;
            }
        }

        public void SelectReference(CmaCalibrationReferenceType type)
        {
            Header.SelectItem(type);
            foreach (var item in Data)
            {
                item.SelectItem(type);    
            }
        }

        public WorkingData SelectedData
        {
            get
            {
                return selectedData;
            }
            set
            {
                selectedData = value;
            }
        }

        public void UnselectItem()
        {
            SelectedData = null;        
        }

        public void SelectItem(double freq)
        {
            SelectedData = QueryDataEntry(freq);        
        }

        /// <summary>
        /// Stores the result on the header's selected item, which must already be set by
        /// SelectReference or the call throws. The reference type used for the per-frequency values
        /// comes from result.Condition.Type, not from the header selection, so the two can differ.
        /// </summary>
        public void Merge(DataMeasurementResult result)
        {
            Header.SelectedItem.Result = result;

            DoMerge(result.Condition.Type, result.Condition.Frequencies, result.Data);
        }

        /// <summary>
        /// Frequencies and data are paired by index, so data needs at least as many entries as
        /// freqs. A frequency with no matching entry makes the merge throw partway through, after
        /// earlier frequencies have already been updated.
        /// </summary>
        private void DoMerge(CmaCalibrationReferenceType type, IList<double> freqs, IList<Complex> data)
        {
            for(int i=0; i<freqs.Count; i++)
            {
                DoMerge(type, freqs[i], data[i]);
            }
        }

        private void DoMerge(CmaCalibrationReferenceType type, double freq, Complex data)
        {
            var entry = QueryDataEntry(freq);
            entry.Merge(type, data);
        }

        /// <summary>
        /// Matches frequencies with exact double equality. A merged frequency must therefore be the
        /// same value the table was built with, and it must occur exactly once, or Single throws.
        /// </summary>
        private WorkingData QueryDataEntry(double freq)
        {
            return Data.Single(d => d.Frequency == freq);   
        }
    }

    public class WorkingHeader
    {
        private readonly RouteEntry route;
        private readonly IDictionary<CmaCalibrationReferenceType, WorkingHeaderItem> items;
        private WorkingHeaderItem selectedItem;

        /// <summary>
        /// Creates one WorkingHeaderItem for each value of the enum. That guarantees the Open,
        /// Short, Load and SelectItem lookups always find a key.
        /// </summary>
        public WorkingHeader(RouteEntry route)
        {
            this.route = Verify.NotNull(route);
            
            var d = new Dictionary<CmaCalibrationReferenceType, WorkingHeaderItem>();
            foreach (CmaCalibrationReferenceType type in Enum.GetValues(typeof(CmaCalibrationReferenceType)))
            {
                d[type] = new WorkingHeaderItem(type);
            }
            items = new Dictionary<CmaCalibrationReferenceType, WorkingHeaderItem>(d);
        }

        public RouteEntry Route
        {
            get
            {
                return route;
            }
        }

        public WorkingHeaderItem Open
        {
            get
            {
                return items[CmaCalibrationReferenceType.Open];
            }
        }

        public WorkingHeaderItem Short
        {
            get
            {
                return items[CmaCalibrationReferenceType.Short];
            }
        }

        public WorkingHeaderItem Load
        {
            get
            {
                return items[CmaCalibrationReferenceType.Load];
            }
        }

        public IEnumerable<WorkingHeaderItem> Items
        {
            get
            {
                return items.Values;
            }
        }

        public WorkingHeaderItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
            }
        }

        public void UnselectItem()
        {
            SelectedItem = null;
        }

        public void SelectItem(CmaCalibrationReferenceType type)
        {
            SelectedItem = items[type];  
        }
    }

    /// <summary>
    /// One reference type's header state within a table. Result is set by WorkingTable.Merge when
    /// this item is the selected one.
    /// </summary>
    public class WorkingHeaderItem
    {
        private readonly CmaCalibrationReferenceType type;
        private int progressPercentage;
        private DataMeasurementResult result;

        public WorkingHeaderItem(CmaCalibrationReferenceType type)
        {
            this.type = type;
        }
        
        public CmaCalibrationReferenceType Type
        {
            get
            {
                return type;
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
            set
            {
                progressPercentage = value;
            }
        }

        public DataMeasurementResult Result
        {
            get
            {
                return result;
            }
            set
            {
                result = value;
            }
        }
    }

    public class WorkingData
    {
        private readonly double freq;
        private readonly IDictionary<CmaCalibrationReferenceType, WorkingDataItem> items;
        private WorkingDataItem selectedItem;        

        /// <summary>
        /// Copies the frequency and the starting value for each reference type from the DataEntry.
        /// Later merges change only this object, not the DataEntry.
        /// </summary>
        public WorkingData(DataEntry data)
        {
            freq = Verify.NotNull(data).Frequency;
            var d = new Dictionary<CmaCalibrationReferenceType, WorkingDataItem>();
            foreach (CmaCalibrationReferenceType type in Enum.GetValues(typeof(CmaCalibrationReferenceType)))
            {
                d[type] = new WorkingDataItem(type, data[type]);
            }
            items = new Dictionary<CmaCalibrationReferenceType, WorkingDataItem>(d);
        }
        
        public double Frequency
        {
            get
            {
                return freq;
            }
        }

        public WorkingDataItem Open
        {
            get
            {
                return items[CmaCalibrationReferenceType.Open];
            }
        }

        public WorkingDataItem Short
        {
            get
            {
                return items[CmaCalibrationReferenceType.Short];
            }
        }

        public WorkingDataItem Load
        {
            get
            {
                return items[CmaCalibrationReferenceType.Load];
            }
        }

        public IEnumerable<WorkingDataItem> Items
        {
            get
            {
                return items.Values;
            }
        }

        public WorkingDataItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
            }
        }

        public void UnselectItem()
        {
            SelectedItem = null;
        }

        public void SelectItem(CmaCalibrationReferenceType type)
        {
            SelectedItem = items[type];      
        }

        /// <summary>
        /// Status becomes true only when neither part is NaN, for example (1.0, NaN) gives false.
        /// Real and Imaginary are overwritten only on success, so a failed merge keeps the previous
        /// values, either the initial reference or the last good measurement, while Fails reports
        /// the failure.
        /// </summary>
        public void Merge(CmaCalibrationReferenceType type, Complex data)
        {
            var item = items[type];
            item.Status = !(Double.IsNaN(data.Real) || Double.IsNaN(data.Imaginary));
            if (item.Status == true)
            {
                item.Real = data.Real;
                item.Imaginary = data.Imaginary;
            }
        }
    }

    /// <summary>
    /// Value for one reference type at one frequency. Status is null until the first merge, true
    /// after a merge without NaN, and false after a merge with NaN.
    /// </summary>
    public class WorkingDataItem
    {
        private readonly CmaCalibrationReferenceType type;
        private int progressPercentage;
        private bool? status;
        private double real;
        private double imaginary;

        public WorkingDataItem(CmaCalibrationReferenceType type, Complex data)
            : this(type, data.Real, data.Imaginary) 
        {            
        }
            
        public WorkingDataItem(CmaCalibrationReferenceType type, double real, double imaginary)
        {
            this.type = type;
            this.real = real;
            this.imaginary = imaginary;
        }
        
        public CmaCalibrationReferenceType Type
        {
            get
            {
                return type;
            }
        }

        public int ProgressPercentage
        {
            get
            {
                return progressPercentage;
            }
            set
            {
                progressPercentage = value;
            }
        }

        public bool? Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }

        public double Real
        {
            get
            {
                return real;
            }
            set
            {
                real = value;
            }
        }

        public double Imaginary
        {
            get
            {
                return imaginary;
            }
            set
            {
                imaginary = value;
            }
        }

        /// <summary>
        /// Builds a new Complex from the current parts on each read, so it reflects any later
        /// merge.
        /// </summary>
        public Complex Data
        {
            get
            {
                return new Complex(Real, Imaginary);
            }
        }
    }
}
