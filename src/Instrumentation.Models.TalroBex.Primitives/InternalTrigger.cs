using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Starts the measurement set up from the control unit; its data follow.
    /// </summary>
    public class InternalTrigger : Setup
    {
        public InternalTrigger(ISetupContext context) : base(context)
        {
        }

        public static ICommand CreateCommand() => new Xe();

        public override void SetUp() => Trigger();

        /// <summary>
        /// Writes the execute command, or queues it while a queue is open.
        /// </summary>
        public void Trigger()
        {
            DataRecordStream.Of(Context.Cuio).Triggered();
            Context.Cuio.Write(CreateCommand());
        }

        /// <summary>
        /// Stops the measurement at once, from any thread.
        /// </summary>
        public void Abort() => Context.Cuio.WriteAb();
    }
}
