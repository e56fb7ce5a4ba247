using System;
using System.Collections.Generic;
using System.Text;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using ISmuDescriptor = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.ISmuDescriptor;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Base of everything that sets the instrument up through a context.
    /// </summary>
    public abstract class Setup
    {
        public delegate void ExecFunc();

        private static ISetupContext globalContext;

        private ISetupContext context;

        protected Setup()
        {
        }

        protected Setup(ISetupContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The context of the whole process; the host sets it once at start.
        /// </summary>
        public static ISetupContext GlobalContext
        {
            get { return globalContext; }
            set { globalContext = value; }
        }

        protected ISetupContext Context => context;

        /// <summary>
        /// Sends the setup to the instrument.
        /// </summary>
        public abstract void SetUp();

        /// <summary>
        /// A copy of the setup; a setup holding other setups or lists copies them too.
        /// </summary>
        public virtual object Clone() => MemberwiseClone();

        /// <summary>
        /// Replaces the context; runs before SetUp.
        /// </summary>
        public virtual void Preset(ISetupContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Reads and clears the error queue and throws for the first error in it.
        /// </summary>
        public void ThrowOnError() => ThrowOnError(context, null);

        /// <summary>
        /// As ThrowOnError, but the codes in the mask, which may be null, are not thrown.
        /// </summary>
        public static void ThrowOnError(ISetupContext context, ErrorCode[] mask)
        {
            foreach (ErrQR error in ReadErrors(context.Cuio))
            {
                if (mask == null || Array.IndexOf(mask, new ErrorCode(error.Code)) < 0)
                {
                    throw CreateException(error);
                }
            }
        }

        /// <summary>
        /// Reads one error, leaving any others in the queue, and throws for it.
        /// </summary>
        protected void ThrowOnErrorNoClear()
        {
            ErrQR error = ErrQR.Parse(context.Cuio.QueryAsString(new ErrQ()));
            if (error.Code != 0) { throw new GenericSetupException(error.Code, error.Message); }
        }

        /// <summary>
        /// The SMU of the descriptor, masked or not; throws ArgumentOutOfRangeException when there
        /// is no such unit.
        /// </summary>
        protected Smu SecureSmu(ISmuDescriptor descriptor)
        {
            Smu smu = context.Configuration.MasklessMap[descriptor] as Smu;
            if (smu == null) { throw new ArgumentOutOfRangeException(nameof(descriptor), descriptor, "Not an SMU."); }
            return smu;
        }

        /// <summary>
        /// The SMU of the descriptor in the map without masked slots; throws
        /// ArgumentOutOfRangeException when it is masked or missing.
        /// </summary>
        protected Smu MapInCtxt(ISmuDescriptor descriptor) => context.Configuration.Map[descriptor] as Smu;

        /// <summary>
        /// The channel of the SMU in the map without masked slots; throws
        /// InvalidResourceDescriptorException when it is masked, missing or not an SMU.
        /// </summary>
        protected Channel ChannelOf(SmuDescriptor descriptor)
        {
            try
            {
                Smu smu = MapInCtxt(descriptor);
                if (smu != null) { return smu.Channel; }
            }
            catch (ArgumentException)
            {
            }
            throw new InvalidResourceDescriptorException(descriptor);
        }

        protected void ExecWithCuioLockContext(ExecFunc f)
        {
            using (context.Cuio.LockContext())
            {
                f();
            }
        }

        /// <summary>
        /// The text of the errors in the queue, which is emptied; "" when there is none.
        /// </summary>
        protected string QueryErrorNotes()
        {
            StringBuilder notes = new StringBuilder();
            foreach (ErrQR error in ReadErrors(context.Cuio))
            {
                if (notes.Length > 0) { notes.Append(Environment.NewLine); }
                notes.Append(error.Code).Append(": ").Append(error.Message);
            }
            return notes.ToString();
        }

        /// <summary>
        /// Waits until everything sent has been executed.
        /// </summary>
        protected void WaitForCompletion()
        {
            while (!context.Cuio.WaitForIssue(TimeSpan.FromMilliseconds(100)))
            {
            }
        }

        /// <summary>
        /// The exception an instrument error stands for; the errors of the expanders and the power
        /// fixture on the digital I/O port have their own.
        /// </summary>
        private static SetupException CreateException(ErrQR error)
        {
            switch (error.Code)
            {
                case ErrorCode.HvceNotFound: return new HvceNotFoundException(error.Message);
                case ErrorCode.HvcuSelfTestFailed: return new HvceHvcuSelfTestFailedException(error.Message);
                case ErrorCode.UhveNotFound: return new UhveNotFoundException(error.Message);
                case ErrorCode.PowerFixtureNotFound: return new PowerFixtureNotFoundException(error.Message);
                case ErrorCode.UhcuSelfTestFailed: return new PowerFixtureUhcuSelfTestFailedException(error.Message);
                case ErrorCode.PowerFixtureEepromCrcError: return new AgN1265AEepromCrcException(error.Message);
                default: return new GenericSetupException(error.Code, error.Message);
            }
        }

        private static List<ErrQR> ReadErrors(IControlUnitIO cuio)
        {
            List<ErrQR> errors = new List<ErrQR>();
            using (cuio.LockContext())
            {
                ErrQR error;
                while ((error = ErrQR.Parse(cuio.QueryAsString(new ErrQ()))).Code != 0)
                {
                    errors.Add(error);
                }
            }
            return errors;
        }

        /// <summary>
        /// Holds the control unit in extended command mode until disposed.
        /// </summary>
        public class ExtendedCommandMode : IDisposable
        {
            private IControlUnitIO cuio;

            public ExtendedCommandMode(IControlUnitIO cuio)
            {
                this.cuio = cuio;
                cuio.EnterExtendedCommandMode();
            }

            public void Dispose()
            {
                cuio.ExitExtendedCommandMode();
            }
        }
    }
}
