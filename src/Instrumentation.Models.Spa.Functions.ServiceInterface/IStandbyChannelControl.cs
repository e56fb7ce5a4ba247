using System;
using System.Threading;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// Whether the standby channels hold their outputs.
    /// </summary>
    public enum StandbyStates
    {
        FullyOff,
        FullyOn,
    }

    /// <summary>
    /// Switches the standby channels on and off; the definition says which channels stand by and
    /// what they force.
    /// </summary>
    public interface IStandbyChannelControl
    {
        event EventHandler StandbyStateChanged;
        event EventHandler CommandIssuing;
        event EventHandler CommandIssued;

        IStandbyChannelDefinition Definition { get; }
        StandbyStates State { get; }
        bool InOperation { get; }
        AutoResetEvent StateChanged { get; }

        void StandbyOn();
        void StandbyOff();
        /// <summary>
        /// Matches the definition to the installed SMUs and their limits.
        /// </summary>
        void FixUpDefinition();
    }
}
