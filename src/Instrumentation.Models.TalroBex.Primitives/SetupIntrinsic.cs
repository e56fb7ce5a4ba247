using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A setting of one channel, sent to the instrument as a command.
    /// </summary>
    public abstract class SetupIntrinsic
    {
        /// <summary>
        /// The command that gives the channel this setting.
        /// </summary>
        public abstract ICommand CreateCommand(Channel channel);
    }
}
