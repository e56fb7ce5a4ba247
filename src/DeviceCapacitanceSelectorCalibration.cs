/*
 * Runs a device capacitance selector calibration through the service interface. Initialize must
 * come first: it saves the ERCMAA assignment, connects the MFCMU channel, loads the current
 * calibration table into a working data set and builds the measurement condition for every
 * reference and distinct route. Each Calibration call measures one route against one reference and
 * merges the result into that data set, SaveAndApply exports it to a file and applies it, and
 * Finishing restores the saved assignment. Instrument access in the three interface methods is
 * serialized by a 300-second context lock.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class DeviceCapacitanceSelectorCalibration : Setup, ServiceInterface.IDeviceCapacitanceSelectorCalibration
    {
        private DeviceCapacitanceSelector configurator;

        private static readonly TimeSpan contextLockTimeout 
            = TimeSpan.FromSeconds(300); 

        private MeasurementCondition cond;
        private ReferenceSetup refsSetup;
        private DataMeasurementSetup measSetup;
        private WorkingDataSet dataSet;
        /// <summary>
        /// Replaced by each DoCalibration call; Abort relies on it being set by an earlier
        /// calibration.
        /// </summary>
        private DataMeasurement driver;
        /// <summary>
        /// ERCMAA state saved by Initialize and restored by Finishing.
        /// </summary>
        private Intrinsics.ErcmaaQR ercmaaQR;

        public DeviceCapacitanceSelectorCalibration(
            ISetupContext context, 
            DeviceCapacitanceSelector configurator)
            : base(context)
        {
            this.configurator = configurator;
            measSetup = new DataMeasurementSetup();
            refsSetup = new ReferenceSetup();
        }

        int ServiceInterface.IDeviceCapacitanceSelectorCalibration.PathCount
        {
            get 
            { 
                // Counts the same distinct and ordered links that pathId indexes in DoCalibration.
                return GetMeasurementRoutes(RouteMapping.Routes).Count(); 
            }
        }

        void ServiceInterface.IDeviceCapacitanceSelectorCalibration.Initialize()
        {
            using (Context.Cuio.LockContext(contextLockTimeout)) { Initialize(); }
        }

        void ServiceInterface.IDeviceCapacitanceSelectorCalibration.Finishing()
        {
            using (Context.Cuio.LockContext(contextLockTimeout))
            { Finishing(); }
            // The idle step runs after the lock is released.
            Idle();
        }

        void ServiceInterface.IDeviceCapacitanceSelectorCalibration.Calibration(
            ServiceInterface.DeviceCapacitanceSelectorCalibrationType type,
            int pathId)
        {
            using (Context.Cuio.LockContext(contextLockTimeout))
            { DoCalibration(type, pathId); }
        }

        void ServiceInterface.IDeviceCapacitanceSelectorCalibration.SaveAndApply(string file)
        {
            // Builds the table from refsSetup's current reference and every route table in the
            // working data set.
            var table = GetTable();
            CmaCalibrationTableIO.Export(table, file);
            configurator.Calibration.CalibrationFile = file;
            configurator.Calibration.SetUp();
        }

        private CmaCalibrationLookupTable GetTable()
        {
            var builder = new LookupTableBuilder(refsSetup.Reference);
            foreach(var table in dataSet.Items)
            {
                var entries = table.Data.Select(
                    d => new DataEntry(d.Frequency, d.Open.Data, d.Short.Data, d.Load.Data));
                builder.Register(table.Route, entries.ToArray());
            }
            return builder.Build();
        }

        void ServiceInterface.IDeviceCapacitanceSelectorCalibration.Abort()
        {
            driver.Abort();
            // The driver flag only stops a correction that has not started, and WriteAb is sent as
            // well.
            Context.Cuio.WriteAb();
        }   

        public override void SetUp()
        { }

        private void Initialize()
        {
            BackupErcmaa();
            Context.Cuio.Write(new Intrinsics.Ercmaa());
            Context.Cuio.Write(new Intrinsics.Cl());
            Context.Cuio.Write(new Intrinsics.Cnx(
                new[] { GetMfCmuChannel() }));
            Reset();
            cond = CreateStartCondition(RouteMapping.Routes);
        }

        private void Finishing()
        {
            Context.Cuio.Write(new Intrinsics.Ercmaio());
            RestoreErcmaa();
        }

        private void Idle()
        {
            var control = new PortControl(Context);
            control.Idle();
        }

        private void DoCalibration(
            ServiceInterface.DeviceCapacitanceSelectorCalibrationType type, 
            int pathId)
        {
            DataMeasurementCondition currentCond;
            switch(type)
            {
                case ServiceInterface.DeviceCapacitanceSelectorCalibrationType.AtFixedOpen: 
                    // First throws InvalidOperationException when the condition contains no item
                    // for that reference type.
                    currentCond = cond.Items.First(
                        t => t.Reference.Type == CmaCalibrationReferenceType.FixedOpen);
                    break;

                case ServiceInterface.DeviceCapacitanceSelectorCalibrationType.AtFixedShort: 
                    currentCond = cond.Items.First(
                        t => t.Reference.Type == CmaCalibrationReferenceType.FixedShort);
                    break;

                default: throw new ArgumentException(
                    string.Format("Unknown CalibrationType {0}", type));
            }

            // pathId is a zero-based index into the ordered distinct routes; a value outside 0 to
            // PathCount - 1 throws IndexOutOfRangeException.
            var route = cond.Routes.ToArray()[pathId];

            dataSet.SelectReference(currentCond.Reference.Type);
            dataSet.SelectItem(route);
            driver = new DataMeasurement(Context, currentCond);
            driver.Route(route);
            // A 100 ms pause separates routing from the measurement.
            System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(100));
            var result = driver.Measure();

            if(result.FailCount > 0) 
            { result = driver.MeasureWithAdaptivePhaseCompen(); }

            dataSet.Merge(result);
        }

        private MeasurementCondition CreateStartCondition(
            IEnumerable<RouteEntry> routes)
        {
            var references = refsSetup.CreateReferences();
            // Builds one measurement condition per reference, all on the MFCMU channel.
            var items = references.Select(
                r => measSetup.CreateCondition(GetMfCmuChannel(), r));
            return new MeasurementCondition(items, GetMeasurementRoutes(routes));
        }

        private IEnumerable<RouteEntry> GetMeasurementRoutes(
            IEnumerable<RouteEntry> routes)
        {
            return routes
                .Select(route => route.GetLink())
                .Distinct()
                .OrderBy(route => TerminalConnection.ConvertToOpenTerminal(route));
        }

        private void Reset()
        {
            var table = CmaCalibrationTableIO.Import(
                configurator.Calibration.GetCalibrationFile());
            Reset(table);
        }

        private void Reset(CmaCalibrationLookupTable table)
        {
            dataSet = CreateDataSet(Verify.NotNull(table));
            // Selects the first table, or null when the data set has no items.
            dataSet.SelectedItem = dataSet.Items.FirstOrDefault();
            refsSetup.Reference = table.Reference;
        }

        private Intrinsics.Channel GetMfCmuChannel()
        {
            return configurator.Cma.MfCmuChannel;
        }

        private WorkingDataSet CreateDataSet(CmaCalibrationLookupTable table)
        {
            // An existing table is reused as is; an empty one starts a new set from the reference
            // and measSetup's frequencies.
            if(table.Items.Any())
            {
                return new WorkingDataSet(table.Items);
            }

            return new WorkingDataSet(
                table.Reference, measSetup.Frequencies); 
        }

        private void BackupErcmaa()
        {
            Context.Cuio.Write(new Intrinsics.ErcmaaQ());
            ercmaaQR = Intrinsics.ErcmaaQR.Parse(Context.Cuio.ReadAsString());
        }

        private void RestoreErcmaa()
        {
            Context.Cuio.Write(new Intrinsics.Ercmaa(
                GetChannel(ercmaaQR.Cmu),
                GetChannel(ercmaaQR.HvSmu),
                GetChannel(ercmaaQR.GSmu)));
        }

        private Intrinsics.Channel GetChannel(int x)
        {
            // A channel value of 0 stands for no assignment and maps to Channel.Null.
            return (x == 0) ? Intrinsics.Channel.Null : Intrinsics.Channel.Decode(x);
        }
    }
}
