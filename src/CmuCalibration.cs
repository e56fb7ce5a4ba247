using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Cmu = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Cmu;
using ChannelUnitComparer = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ChannelUnitComparer;
using PrivateProfile = Agilent.B1500.Library.ServiceInterface.PrivateProfile;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /*
     * @brief Represents CMU Calibration setup information.
     */
    [Library.FunctionModuleAttribute(typeof(CodeModule),
                    typeof(DataModule),
                    typeof(PrivateProfile), ModificationControl = false)]
    [Guid("9BB2F78E-6C66-45ee-9FCD-37CB6144BE72")]
    [XmlRoot("CmuCalibration", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class CmuCalibration :
        Library.FunctionModule,
        ServiceInterface.ICmuCalibration,
        IDisposable
    {
        /// <summary>
        /// Holds only CmuCalibrationItem instances; the ItemsIO cast and the indexer depend on
        /// this.
        /// </summary>
        ArrayList items;

        ///*
        //** @brief Constructs a CMU Calibration object.
        //*/
        public CmuCalibration()
        {
            this.items = new ArrayList();
        }

        ///*
        // * @brief Gets or sets all CMU Calibration collection items.
        // */
        public CmuCalibrationItem[] ItemsIO
        {
            get { return (CmuCalibrationItem[])this.items.ToArray(typeof(CmuCalibrationItem)); }
            // Replaces the list wholesale, for example on deserialization; null items are
            // rejected.
            set { Throw.ForNullItem(value); this.items = new ArrayList(value); }
        }

        ///*
        // * @brief Gets the count of the items of this collection.
        // */
        public int Count
        {
            get { return this.items.Count; }
        }

        ///*
        // * @brief Gets a collection item at specified index.
        // * @param[in] index The index of the item.
        // */
        [XmlIgnore]
        ServiceInterface.ICmuCalibrationItem ServiceInterface.ICmuCalibration.this[int index]
        {
            get { return this[index]; }
        }

        ///*
        // * @brief Gets a collection item at specified index.
        // * @param[in] index The param is the index of the item.
        // */
        [XmlIgnore]
        public CmuCalibrationItem this[int index]
        {
            get { return (CmuCalibrationItem)this.items[index]; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the collection disposes every item it holds, so items must not be
                // shared with another owner.
                foreach (CmuCalibrationItem cci in this.items)
                {
                    cci.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        ///*
        // * @brief Adds a CMU Calibration collection item.
        // * @param[in] item
        // */
        public void Add(CmuCalibrationItem item)
        {
            Throw.ForNull(item);
            this.items.Add(item);
        }

        ///*
        // * @brief Removes the specified CMU Calibration collection item.
        // * @param[in] item CMU calibration item.
        // */
        public void Remove(CmuCalibrationItem item)
        {
            this.items.Remove(item);
        }

        /// <summary>
        /// Aligns the stored items with the installed CMUs: items for missing CMUs are dropped,
        /// kept items are trimmed to their unit, and a default item is added for each unmatched
        /// CMU.
        /// </summary>
        public CmuCalibration FixUp()
        {
            Cmu[] cmus = Primitives.Setup.GlobalContext.Configuration.GetCmus();
            int i = 0;

            while (i < this.items.Count)
            {
                CmuCalibrationItem item = (CmuCalibrationItem)this.items[i];

                if (this.Contains(cmus, item.Target))
                {
                    item.FixUp();
                    // The index advances only when an item is kept, because RemoveAt shifts the
                    // next item down to i.
                    i++;
                }
                else
                {
                    this.items.RemoveAt(i);
                }
            }

            for (int j = 0; j < cmus.Length; j++)
            {
                if (!this.ReadyFor(cmus[j]))
                {
                    // Matching is by channel through ChannelUnitComparer, so at most one item is
                    // added for each channel.
                    this.items.Add(new CmuCalibrationItem(cmus[j]));
                }
            }

            return this;
        }

        ///*
        // * @brief Restores to the hardware state.
        // */
        public void Restore()
        {
            foreach (CmuCalibrationItem cci in this.items)
            {
                // Sync up the hardware state.
                cci.Preset(Primitives.Setup.GlobalContext);
                // Preset must come first so each item has a context before Restore talks to the
                // hardware.
                cci.Restore();
            }
        }

        public void ThrowRuntimeException()
        {
            Primitives.Setup.GlobalContext.Cuio.AssertOnline();
        }

        private bool Contains(Cmu[] cmus, Cmu cmu)
        {
            for (int i = 0; i < cmus.Length; i++)
            {
                if (ChannelUnitComparer.CompareChannel(cmus[i], cmu) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        ///*
        // * Determines whether this CMU Calibration object holds an item for the specified CMU.
        // * @param[in] cmu CMU object.
        // * @return True if an item for the CMU exists.
        // */
        private bool ReadyFor(Cmu cmu)
        {
            foreach (CmuCalibrationItem cci in this.items)
            {
                if (ChannelUnitComparer.CompareChannel(cci.Target, cmu) == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
