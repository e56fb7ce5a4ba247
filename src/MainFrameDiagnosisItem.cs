/*
 * Base class holding one diagnosis result and an Updated event for each item. Subclasses call
 * UpdateResult to store PASS, FAIL or none and notify listeners synchronously, while Clear resets
 * the result without notifying.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.InterOpModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public abstract class MainFrameDiagnosisItem : AutoMarshalByRefObject, IMainFrameDiagnosisItem
    {
        public static readonly IDescriptor None = new Descriptor("----", "Not diagnosed yet.");

        public static readonly IDescriptor Pass = new Descriptor("PASS", "Diagnosis passed.");

        public static readonly IDescriptor Fail = new Descriptor("FAIL", "Diagnosis failed.");

        /// <summary>
        /// Volatile, so a change made through Enabled is seen by a subclass checking it on another
        /// thread; setting it raises no event.
        /// </summary>
        protected volatile bool enabled;

        private IDescriptor result;
        private EventHandler updated;

        public MainFrameDiagnosisItem()
        {
            enabled = true;
            result = None;
            // Starting with the empty Fallback handler keeps updated non-null, so UpdateResult
            // needs no null check even after every external handler is removed.
            updated = Fallback;
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public IDescriptor Target => GetTarget();
        public IDescriptor Result => result;
        public event EventHandler Updated
        {
            add { updated += value; }
            remove { updated -= value; }
        }

        protected abstract IDescriptor GetTarget();
        public void Clear() => result = None;

        protected void UpdateResult(IDescriptor result)
        {
            // The result is stored before handlers run, so a handler that reads Result sees the
            // new value.
            this.result = result;
            updated(this, EventArgs.Empty);
        }

        private static void Fallback(object sender, EventArgs args)
        {
        }
    }
}
