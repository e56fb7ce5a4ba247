/*
 * Runs the self-calibration of one instrument slot and keeps its outcome. The factory methods
 * build one item for the mainframe, plus one item for each module slot that holds at least one
 * resource. Calibrate hands SetUp to ExecWithCuioLockContext. SetUp writes a CalQ for the slot,
 * polls until a CalQR reply arrives, and reports Pass or Fail depending on whether the slot is in
 * the reply's failed list. Abort and Cuio errors only set a volatile flag, which the polling loop
 * checks. UpdateResult masks or unmasks the slot in the configuration and raises Updated.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using CommunicatorTimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;
using Switch = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.Switch;
using Slot = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.Slot;
using IDescriptor = Agilent.B1500.DataModels.IDescriptor;
using ISmuDescriptor = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.ISmuDescriptor;
using IAsHrSmuQualifier = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface.IAsHrSmuQualifier;
using CalQ = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CalQ;
using CalQR = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CalQR;
using CalibrationStatus = Agilent.B1500.Instrumentation.Models.Spa.Functions.CalibrationStatus;
using Descriptor = Agilent.B1500.DataModels.Descriptor;
using IResourceDescriptorSet = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.IResourceDescriptorSet;
using ResourceDescriptorSet = Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceDescriptorSet;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class CalibrationItem : Primitives.Setup, Spa.Functions.ServiceInterface.ICalibrationItem, Spa.Functions.ICalibrationItem
    {
        /// <summary>
        /// Read timeout passed to every ReadAsString call. When a read times out, the loops sleep
        /// for pollingSpan and read again.
        /// </summary>
        private const int timeout = 50;
        /// <summary>
        /// Passed to Thread.Sleep, so the wait between reads is 1000 milliseconds.
        /// </summary>
        private const int pollingSpan = 1 * 1000;
        /// <summary>
        /// When false, SetUp returns at once and sends nothing to the instrument.
        /// </summary>
        private volatile bool enabled;
        private IDescriptor target;
        private IDescriptor result;
        private string notes;
        private CalQ calQ;
        private bool extended;
        private System.EventHandler updated;
        /// <summary>
        /// True only while SetUp runs. Abort uses it to ignore requests made outside a run.
        /// </summary>
        private volatile bool calibrating;
        /// <summary>
        /// Read before every read attempt in InvokeCalibration. It is set by Abort or by a Cuio
        /// ErrorOccurred event.
        /// </summary>
        private volatile bool aborting;

        /// <summary>
        /// <b>None (Undefined)</b>, <b>Pass</b>, <b>Fail</b> or <b>Block (Undefined)</b>
        /// </summary>
        public static readonly IDescriptor None = CalibrationStatus.None;
        /// <summary>
        /// <b>None (Undefined)</b>, <b>Pass</b>, <b>Fail</b> or <b>Block (Undefined)</b>
        /// </summary>
        public static readonly IDescriptor Pass = CalibrationStatus.Pass;
        /// <summary>
        /// <b>None (Undefined)</b>, <b>Pass</b>, <b>Fail</b> or <b>Block (Undefined)</b>
        /// </summary>
        public static readonly IDescriptor Fail = CalibrationStatus.Fail;

        /// <summary>
        /// @brief Creates an instance of CalibrationItem's inheritor for the Ground Unit and Central ADC.
        /// @param[in] context An Instrumentation.Models.TalroBex.Primitives.ISetupContext object.
        /// @return Ground Unit and Central ADC object reference.
        /// </summary>
        public static CalibrationItem CreateMainFrameItem(Primitives.ISetupContext context)
        {
            // Uses the fixed MainFrame slot and a fixed descriptor, so it does not depend on the
            // resource map.
            return (new CalibrationItem(context, Slot.MainFrame, new Descriptor("GNDU+ADC", "Ground Unit and Central ADC.")));
        }

        /// <summary>
        /// @brief Creates a full set of array of the CalibrationItem instances.
        /// In some cases, a unique instance is associated with several resources.
        /// Note here that the Ground Unit and Central ADC are contained as a single item.
        /// @param[in] context An Instrumentation.Models.TalroBex.Primitives.ISetupContext object.
        /// @return Array of CalibrationItem instances.
        /// </summary>
        public static CalibrationItem[] CreateFullSet(Primitives.ISetupContext context)
        {
            Throw.ForNull(context);
            ArrayList items = new ArrayList();

            // The mainframe item always comes first in the returned array.
            items.Add(CreateMainFrameItem(context));

            foreach (Intrinsics.ModuleSlot slot in Intrinsics.ModuleSlot.Enumerate())
            {
                // Holds every resource in the maskless map whose slot equals this module slot. A
                // slot with no resources adds no item.
                IResourceDescriptorSet scps = GetResourceDescriptorsFromSlot(context, slot);
                if (scps.Count == 1)
                {
                    // A single resource goes through the public constructor, which looks its slot
                    // up again in the maskless map.
                    items.Add(new CalibrationItem(context, scps[0]));
                }
                else if (scps.Count > 1)
                {
                    // Several resources in one slot share one item. For example, resources "A" and
                    // "B" give a target described as "A,B".
                    items.Add(new CalibrationItem(context, (Slot)slot, Concatenate(scps)));
                }
            }
            return (CalibrationItem[])items.ToArray(typeof(CalibrationItem));
        }

        /// <summary>
        /// @brief Creates an instance of CalibrationItem for a Signal Conditioning Path.
        /// The calibration can initiate by Execute() method of this instance.
        /// @param[in] context An Instrumentation.Models.TalroBex.Primitives.ISetupContext object.
        /// @param[in] resDscr Resource descriptor indicating a SCP. resDscr.BusAddress should indicate this CalibrationItem.
        /// </summary>
        public CalibrationItem(Primitives.ISetupContext context, Generic.Primitives.ServiceInterface.IResourceDescriptor resDscr) :
            this(context, (Slot)context.Configuration.MasklessMap[Verify.NotNull(resDscr)].Slot, Verify.NotNull(resDscr))
        {
        }

        /// <summary>
        /// Each item starts enabled, non-extended, with result None and empty notes. Its CalQ
        /// carries the slot for the whole life of the item.
        /// </summary>
        private CalibrationItem(Primitives.ISetupContext context, Slot slot, IDescriptor target) : base(context)
        {
            this.enabled = true;
            this.target = target;
            this.result = None;
            this.notes = string.Empty;
            this.calQ = new CalQ();
            this.calQ.Slot = slot;
            this.extended = false;
            // Fallback is a no-op handler, so raising updated never fails when nobody has
            // subscribed.
            this.updated = new System.EventHandler(Fallback);
            this.calibrating = false;
            this.aborting = false;
        }

        public bool Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        public bool Extendable
        {
            // True only when the target is an ISmuDescriptor whose Qualifier is an
            // IAsHrSmuQualifier.
            get { return this.TestExtendability(); }
        }

        public bool Extended
        {
            get { return this.extended; }
            set { this.extended = value; }
        }

        public IDescriptor Target
        {
            get { return this.target; }
        }

        public IDescriptor Result
        {
            get { return this.result; }
        }

        public string Notes
        {
            get { return this.notes; }
        }

        public event System.EventHandler Updated
        {
            add { this.updated += value; }
            remove { this.updated -= value; }
        }

        /// <summary>
        /// @brief Initiate the calibration by this item.
        /// </summary>
        public void Calibrate()
        {
            this.ExecWithCuioLockContext(this.SetUp);
        }

        /// <summary>
        /// @brief Implements SetUpable.SetUp.
        /// </summary>
        public override void SetUp()
        {
            if (this.enabled == false)
            {
                return;
            }

            // A Cuio error during the run sets aborting, which ends polling through
            // AbortCalibration. Delegate equality compares target and method, so the new delegate
            // in the finally block removes this same subscription.
            this.Context.Cuio.ErrorOccurred += new System.EventHandler(this.AssertAborting);
            try
            {
                this.calibrating = true;
                this.aborting = false;
                // A non-extendable target always uses Switch.On. An extendable one uses On when
                // Extended is true and Off when it is false. Only Off goes through extended
                // command mode.
                this.calQ.Extension = this.TestExtendability() ? (this.extended ? Switch.On : Switch.Off) : Switch.On;

                if (this.calQ.Extension.Equals(Switch.Off))
                {
                    this.InvokeCalibrationInExtendedCommandMode();
                }
                else
                {
                    this.InvokeCalibration();
                }
            }
            finally
            {
                // Runs even if calibration throws. A later Abort then sees calibrating as false
                // and does nothing.
                this.aborting = false;
                this.calibrating = false;
                this.Context.Cuio.ErrorOccurred -= new System.EventHandler(this.AssertAborting);
            }
        }

        /// <summary>
        /// @brief Abort the calibration.
        /// The complete of the method doesn't mean 'the calibration has been completed',
        /// but 'the calibration will be aborted'.
        /// </summary>
        public void Abort()
        {
            // Abort only requests a stop. The polling loop sees the flag at its next iteration, so
            // the call returns before the instrument stops.
            if (this.calibrating == false)
            {
                return;
            }

            this.aborting = true;
        }

        /// <summary>
        /// @brief Reflects the calibration result.
        /// This method is called by the ConfigurationSetup.Calibrate method.
        /// @param[in] calQR Calibration query output.
        /// </summary>
        public void Reflect(CalQR calQR)
        {
            Throw.ForNull(calQR);

            // Pass when the slot is absent from FailedSlots, otherwise Fail. Either way the slot's
            // mask is updated.
            if (Array.IndexOf(calQR.FailedSlots, this.calQ.Slot) < 0)
            {
                this.UpdateResult(Pass);
            }
            else
            {
                this.UpdateResult(Fail);
            }
        }

        public void Clear()
        {
            // None neither masks nor unmasks the slot, but Updated is still raised.
            this.UpdateResult(None);
        }

        private bool TestExtendability()
        {
            ISmuDescriptor smuDscr = this.target as ISmuDescriptor;
            return (smuDscr != null && smuDscr.Qualifier is IAsHrSmuQualifier);
        }

        private void InvokeCalibrationInExtendedCommandMode()
        {
            // Exit runs in finally, so the Cuio leaves extended command mode even when calibration
            // throws.
            this.Context.Cuio.EnterExtendedCommandMode();
            try
            {
                this.InvokeCalibration();
            }
            finally
            {
                this.Context.Cuio.ExitExtendedCommandMode();
            }
        }

        private void InvokeCalibration()
        {
            // Clears the buffer before the CalQ is written, so older output is not parsed as this
            // slot's reply. The result is reset to None before polling, so listeners see that a
            // run has started.
            this.Context.Cuio.ClearBuffer();
            this.Context.Cuio.Write(this.calQ);
            this.UpdateResult(None);

            while (true)
            {
                // Checked before each read, so an abort takes effect after at most one read
                // timeout plus one pollingSpan.
                if (this.aborting == true)
                {
                    this.AbortCalibration();
                    return;
                }

                try
                {
                    // Only timeouts are retried. A parse failure or any other exception leaves the
                    // loop and propagates out of SetUp after its finally block.
                    CalQR calQR = CalQR.Parse(this.Context.Cuio.ReadAsString(CalibrationItem.timeout));
                    this.notes = this.QueryErrorNotes();
                    this.UpdateResult(Array.IndexOf(calQR.FailedSlots, this.calQ.Slot) < 0 ? Pass : Fail);
                }
                catch (CommunicatorTimeoutException)
                {
                    System.Threading.Thread.Sleep(CalibrationItem.pollingSpan);
                    continue;
                }
                // The loop ends after the first reply that parses.
                break;
            }
        }

        private void AbortCalibration()
        {
            // After the abort is sent, one read is tried. A reply that arrives is handled exactly
            // like a normal completion.
            this.Context.Cuio.WriteAb();

            try
            {
                CalQR calQR = CalQR.Parse(this.Context.Cuio.ReadAsString(CalibrationItem.timeout));
                this.notes = this.QueryErrorNotes();
                this.UpdateResult(Array.IndexOf(calQR.FailedSlots, this.calQ.Slot) < 0 ? Pass : Fail);
                return;
            }
            catch (CommunicatorTimeoutException)
            {
                // falls back to polling the error notes.
            }

            // Retries until QueryErrorNotes succeeds without a timeout. Empty notes give None,
            // which leaves the mask unchanged. Any notes give Fail, which masks the slot.
            while (true)
            {
                try
                {
                    this.notes = this.QueryErrorNotes();
                    this.UpdateResult(this.notes.Length == 0 ? None : Fail);
                }
                catch (CommunicatorTimeoutException)
                {
                    System.Threading.Thread.Sleep(CalibrationItem.pollingSpan);
                    continue;
                }
                break;
            }
        }

        private void AssertAborting(object sender, System.EventArgs args)
        {
            this.aborting = true;
        }

        private void UpdateResult(IDescriptor result)
        {
            // Stores the result first, then applies it: Fail masks the slot, Pass unmasks it, and
            // None leaves the mask as it is. The updated handlers run in every case.
            if ((this.result = result).Equals(Fail))
            {
                this.Context.Configuration.Mask(this.calQ.Slot);
            }
            else if (this.result.Equals(Pass))
            {
                this.Context.Configuration.Unmask(this.calQ.Slot);
            }
            this.updated(this, System.EventArgs.Empty);
        }

        private static IResourceDescriptorSet GetResourceDescriptorsFromSlot(
            Primitives.ISetupContext context,
            Intrinsics.ModuleSlot slot
        )
        {
            // Scans every resource in the maskless map and keeps those whose slot matches, in map
            // order.
            ResourceDescriptorSet target = new ResourceDescriptorSet();
            ResourceDescriptorSet allContainedScp =
                context.Configuration.MasklessMap.GetResourceDescriptors();

            for (int i = 0; i < allContainedScp.Count; i++)
            {
                if (context.Configuration.MasklessMap[allContainedScp[i]].Slot.Equals(slot))
                {
                    target.Add(allContainedScp[i]);
                }
            }
            return target;
        }

        private static IDescriptor Concatenate(IResourceDescriptorSet set)
        {
            ArrayList descrs = new ArrayList();

            for (int i = 0; i < set.Count; i++)
            {
                descrs.Add(set[i].ToString());
            }
            // Joins the descriptors' ToString values with commas and no spaces. An empty set gives
            // an empty description.
            return new Descriptor(string.Join(",", (string[])descrs.ToArray(typeof(string))));
        }

        /// <summary>
        /// Default updated handler. It lets UpdateResult invoke the delegate without a null check.
        /// </summary>
        private static void Fallback(object sender, System.EventArgs args)
        {
        }
    }
}
