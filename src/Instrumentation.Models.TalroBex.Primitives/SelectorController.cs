/*
 * Lets the selector switching write path commands and check errors through a context without
 * deriving from Setup.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Drives the SMU/AUX selector through a context.
    /// </summary>
    public class SelectorController
    {
        private ISetupContext context;

        public SelectorController(ISetupContext context)
        {
            this.context = context;
        }

        internal void Switch(int port, Erssp.Paths path) => context.Cuio.Write(new Erssp { Port = port, Path = path });

        /// <summary>
        /// Empties the error queue and throws for its first error; a null mask means no code is
        /// skipped.
        /// </summary>
        internal void ThrowOnError() => Setup.ThrowOnError(context, null);
    }
}
