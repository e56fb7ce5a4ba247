using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A setup of one CMU, named by CmuName, such as "CMU8".
    /// </summary>
    public abstract class CmuChannelSetup : Setup
    {
        public string CmuName { get; set; }

        public CmuDescriptor CmuDscr => new CmuDescriptor(CmuName);

        /// <summary>
        /// The channel of the CMU; throws ArgumentOutOfRangeException when no such CMU is
        /// installed and unmasked.
        /// </summary>
        protected Channel Channel => (Context.Configuration.Map[CmuDscr] as Cmu ?? throw new ArgumentOutOfRangeException(nameof(CmuName), CmuName, "Not a CMU.")).Channel;
    }
}
