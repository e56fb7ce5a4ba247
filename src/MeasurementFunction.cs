/*
 * Runs one instrument measurement at a time through the control unit I/O of an injected setup
 * context, leaving the measurement steps to derived classes. InvokeMeasurementFunction takes a
 * trigger mutex, subscribes to the I/O error and interlock events, clears the queue, and runs
 * InvokeMeasurement between two writes of a static error-mask command. It then unsubscribes,
 * raises any interlock exception, and checks the instrument for errors. Abort may be called from
 * another thread; it sets a flag that derived code can read and calls AbortMeasurement. Measured
 * values leave through replaceable sink delegates, and XferMode objects switch the transfer mode
 * for the length of a using block.
 */
using System;
using System.Xml.Serialization;
using System.Threading;
using System.Runtime.InteropServices;
using Agilent.B1500.DataModels;
using Agilent.B1500.Nls;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// B1500A 测量功能类.
    /// </summary>
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("MeasurementFunction", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [Guid("40931D0A-D49C-455b-AF25-FC33CE76764B")]
    public abstract class MeasurementFunction : FunctionModule, IMeasurementFunction, ICloneable
    {
        #region Componets

        private ISetupContext context;
        /// <summary>
        /// Held for the whole of a run, so Running and a second InvokeMeasurementFunction from
        /// another thread can detect an active measurement.
        /// </summary>
        private Mutex triggerMutex;
        /// <summary>
        /// Lets only one Abort at a time reach AbortMeasurement.
        /// </summary>
        private Mutex abortMutex;
        /// <summary>
        /// Volatile so that a thread polling Aborting sees writes made by Abort or event handlers
        /// on other threads.
        /// </summary>
        private volatile bool aborting;
        private volatile bool errorAsserted;
        private DataSinkingMethod dataSinker;
        private BulkyDataSinkingMethod bulkyDataSinker;
        private InterlockOpenException interlockOpen;
        #endregion // Componets

        #region Constructors

        /// <summary>
        /// 初始化 MeasurementFunction 类的新实例.
        /// </summary>
        /// <param name="context">setup 上下文</param>
        protected MeasurementFunction(ISetupContext context)
        {
            Throw.ForNull(context);
            // Sinks start as Fallback, which discards data and returns 0, so SinkData never calls
            // a null delegate.
            dataSinker = Fallback;
            bulkyDataSinker = Fallback;
            interlockOpen = null;
            this.context = context;
            this.triggerMutex = new Mutex();
            this.abortMutex = new Mutex();
            this.aborting = false;
            this.errorAsserted = false;
        }

        /// <summary>
        /// 初始化 MeasurementFunction 类的新实例.
        /// </summary>
        protected MeasurementFunction(MeasurementFunction x)
        {
            dataSinker = Fallback;
            bulkyDataSinker = Fallback;
            interlockOpen = null;
            // Only the context reference is shared with the source; sinkers, mutexes and flags
            // start fresh, so a clone is never seen as running.
            this.context = x.context;
            this.triggerMutex = new Mutex();
            this.abortMutex = new Mutex();
            this.aborting = false;
            this.errorAsserted = false;
        }

        #endregion // Constructors

        #region Properties

        public bool Running
        {
            get
            {
                // A zero timeout turns this into a test. A Mutex is reentrant, so the thread that
                // already holds it gets true and Running reads false on that thread.
                if (triggerMutex.WaitOne(0, false))
                {
                    // The probe acquired the mutex, so it must release it at once, or the next run
                    // would be blocked.
                    triggerMutex.ReleaseMutex();
                    return false;
                }
                return true;
            }
        }

        protected ISetupContext Context { get { return context; } }
        protected bool Aborting { get { return aborting; } }
        protected bool ErrorAsserted { get { return errorAsserted; } }
        #endregion // Properties

        #region Abstract operations

        public abstract object Clone();

        public abstract DatumDescriptorSet CollectData();

        public abstract void SelectData(DatumDescriptorSet data);

        public abstract DatumDescriptorSet GetData();

        protected abstract bool InvokeMeasurement();

        protected abstract void AbortMeasurement();

        #endregion // Abstract operations

        #region Public operations

        /// <summary>
        /// 接收新的运行时环境 <see cref="ISetupContext"/> 对象.
        /// </summary>
        /// <param name="context">setup 上下文</param>
        public virtual void Preset(ISetupContext context)
        {
            Throw.ForNull(context);
            this.context = context;
        }

        /// <summary>
        /// Derived classes override this; the base reports 0.
        /// </summary>
        public virtual int Var2Count { get { return 0; } }

        /// <summary>
        /// 注入数据下沉流.
        /// </summary>
        /// <param name="dataSinker">数据下沉流</param>
        public void SetDataSinker(DataSinkingMethod dataSinker)
        {
            // Passing null restores the discarding Fallback instead of storing null.
            this.dataSinker = dataSinker ?? Fallback;
        }

        /// <summary>
        /// 注入块状数据下沉流.
        /// </summary>
        /// <param name="bulkyDataSinker">块状数据下沉流</param>
        public void SetBulkyDataSinker(BulkyDataSinkingMethod bulkyDataSinker)
        {
            this.bulkyDataSinker = bulkyDataSinker ?? Fallback;
        }

        public bool Invoke()
        {
            // The context lock is held for the whole measurement, including the error checks made
            // in the finally blocks.
            using (context.Cuio.LockContext())
            { return InvokeMeasurementFunction(); }
        }

        /// <summary>
        /// 执行测量功能.
        /// </summary>
        /// <returns>测量功能是否中止</returns>
        public bool InvokeMeasurementFunction()
        {
            // If another thread holds the mutex, nothing runs and the method returns true straight
            // away.
            if (triggerMutex.WaitOne(0, false))
                try
                {
                    // Clears state left by the previous run before the handlers are attached, so
                    // earlier events cannot affect this run.
                    interlockOpen = null;
                    aborting = false;
                    errorAsserted = false;
                    EnableRuntimeErrorHandling();
                    try
                    {
                        // Queued I/O is cleared before the measurement writes its own commands.
                        context.Cuio.ResetQueue();
                        return InvokeMeasurementMaskingNoError();
                    }
                    finally { DisableRuntimeErrorHandling(); errorAsserted = false; aborting = false; if (interlockOpen != null) throw interlockOpen; AssertNoError(); }
                }
                finally
                { triggerMutex.ReleaseMutex(); }
            // Reached only when the mutex could not be taken.
            return true;
        }

        /// <summary>
        /// 中止正在进行的测量功能.
        /// </summary>
        public void Abort()
        {
            // A second Abort that arrives while one is running returns at once.
            if (abortMutex.WaitOne(0, false))
            {
                try
                {
                    // The flag is set before AbortMeasurement is called, so derived code that
                    // checks Aborting already sees true.
                    aborting = true;
                    AbortMeasurement();
                }
                finally
                { abortMutex.ReleaseMutex(); }
            }
        }
        #endregion // Public operations
       
        #region Primitives

        protected override void OnSave()
        {
            // Sets TryFree before the base save runs.
            SetProperty(ModuleProperties.TryFree);
            base.OnSave();
        }

        /// <summary>
        /// 数据下沉.
        /// </summary>
        /// <param name="buffer">数据缓存</param>
        /// <returns>已经下沉的数据量</returns>
        protected int SinkData(IQualifiedDouble[] buffer)
        {
            return dataSinker(buffer);
        }

        /// <summary>
        /// 块装数据下沉.
        /// </summary>
        /// <param name="buffer">数据缓冲区</param>
        /// <param name="flushing">缓冲区将要清空的标记</param>
        /// <returns>已经下沉的数据量</returns>
        protected int SinkBulkyData(IQualifiedDouble[][] buffer, bool flushing)
        {
            return bulkyDataSinker(buffer, flushing);
        }

        /// <summary>
        /// 错误屏蔽,派生类根据需要改写此方法
        /// </summary>
        protected virtual ErrorCode[] GetErrorMask()
        {
            // Null means the base class masks no error codes in AssertNoError.
            return null;
        }

        #endregion // Primitives

        #region Tools

        /// <summary>
        /// Trigs the measurement function with the no error definition.
        /// </summary>
        /// <returns>False if the measurement is aborted</returns>
        private bool InvokeMeasurementMaskingNoError()
        {
            // The mask is written before and after the measurement. The finally block sends the
            // second write even when InvokeMeasurement throws.
            MaskNoError();
            try { return InvokeMeasurement(); }
            finally { MaskNoError(); }
        }

        private void EnableRuntimeErrorHandling()
        {
            // These handlers stay attached only for the run. DisableRuntimeErrorHandling removes
            // them in the finally block, so they do not pile up across runs.
            context.Cuio.ErrorOccurred += AssertError;
            context.Cuio.InterlockOpened += ReportInterlockOpen;
        }

        private void DisableRuntimeErrorHandling()
        {
            context.Cuio.InterlockOpened -= ReportInterlockOpen;
            context.Cuio.ErrorOccurred -= AssertError;
        }

        private void AssertError(object sender, EventArgs args)
        {
            // Only records the event. The instrument is checked afterwards in AssertNoError.
            errorAsserted = true;
        }

        // NOTE: By default, opening atomic-switch interlock does not generate
        // error. We need additional error handling in this implementation.
        private void ReportInterlockOpen(object sender, EventArgs args)
        {
            // Kept instead of thrown, because the event can occur in the middle of the
            // measurement. The finally block in InvokeMeasurementFunction throws it, ahead of
            // AssertNoError.
            interlockOpen = new InterlockOpenException(context.Cuio.InterlockVth);
        }

        private void MaskNoError()
        {
            context.Cuio.Write(noErrorMask);
        }

        private void AssertNoError()
        {
            // The buffer is cleared first, then Setup.ThrowOnError checks the context using the
            // derived class's mask.
            context.Cuio.ClearBuffer();
            Setup.ThrowOnError(context, GetErrorMask());
        }

        /// <summary>
        /// Built once and shared by all instances, because every run writes the same command.
        /// </summary>
        private static readonly Errmsk noErrorMask = CreateNoErrorMask();

        private static Errmsk CreateNoErrorMask()
        {
            // The mask takes 0 and has ErrorReport set to Off.
            return new Errmsk(0) { ErrorReport = Errmsk.ErrorReports.Off };
        }

        private static int Fallback(IQualifiedDouble[] buffer) { return 0; }
        private static int Fallback(IQualifiedDouble[][] buffer, bool flushing) { return 0; }
        #endregion // Tools

        #region Binding
        [XmlRoot("Binding", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions.MeasurementFunction")]
        public class Binding : ModuleBinding, ICloneable
        {
            /// <summary>
            /// A parameterless constructor, as needed for XmlSerializer.
            /// </summary>
            public Binding() { }

            public Binding(MeasurementFunction target) : base(target) { }

            /// <summary>
            /// The copy refers to the module by ModuleId instead of by object.
            /// </summary>
            protected Binding(Binding x) : base(x.ModuleId) { }

            public MeasurementFunction Bound
            {
                // Casts the module resolved by the base binding. The cast throws if the bound
                // module is not a MeasurementFunction.
                get { return ((MeasurementFunction)FunctionModule); }
            }

            public virtual Binding Clone()
            {
                return new Binding(this);
            }

            object ICloneable.Clone()
            {
                return Clone();
            }
        }
        #endregion // Binding

        #region XferMode

        /// <summary>
        /// The constructor switches the transfer mode and Dispose calls Restore, so a using block
        /// brackets the transfer. Callers can choose NullXferMode or BulkyXferMode and write the
        /// same code for both.
        /// </summary>
        protected abstract class XferMode : IDisposable
        {
            protected IControlUnitIO cuio;

            protected XferMode(IControlUnitIO cuio)
            {
                // The field is assigned inside the null check, so the check tests the stored
                // value.
                Throw.ForNull(this.cuio = cuio);
            }

            protected abstract void Restore();

            void IDisposable.Dispose()
            {
                Restore();
            }
        }

        protected sealed class NullXferMode : XferMode
        {
            public static XferMode Create(IControlUnitIO cuio)
            {
                return new NullXferMode(cuio);
            }

            public NullXferMode(IControlUnitIO cuio) : base(cuio)
            { }

            /// <summary>
            /// Does nothing, because construction changed nothing.
            /// </summary>
            protected override void Restore()
            { }
        }

        protected sealed class BulkyXferMode : XferMode
        {
            public static XferMode Create(IControlUnitIO cuio)
            {
                return new BulkyXferMode(cuio);
            }

            public BulkyXferMode(IControlUnitIO cuio) : base(cuio)
            {
                // The Bulk mode command is sent inside an extended command mode scope, which ends
                // after this one write.
                using (new Setup.ExtendedCommandMode(this.cuio))
                { this.cuio.Write(new XxParam3(XxParam3.Mode.Bulk)); }
            }

            protected override void Restore()
            {
                // Returns the mode to Normal in its own extended command mode scope, matching the
                // constructor.
                using (new Setup.ExtendedCommandMode(cuio))
                    cuio.Write(new XxParam3(XxParam3.Mode.Normal));
            }
        }

        #endregion // XferMode
    }
}
