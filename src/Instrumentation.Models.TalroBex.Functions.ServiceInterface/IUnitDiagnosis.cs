using System.Threading;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// The self-test of the mainframe and of each occupied slot, run in the background.
    /// </summary>
    public interface IUnitDiagnosis
    {
        int Count { get; }
        IUnitDiagnosisItem this[int index] { get; }
        bool Diagnosing { get; }
        AutoResetEvent StateChanged { get; }
        AutoResetEvent ResultUpdated { get; }
        bool Diagnose();
        void Abort();
        bool Recover();
        bool QueryLastResults();
        void ThrowRuntimeException();
    }

    /// <summary>
    /// The self-test of one slot: its result and the notes the instrument gave.
    /// </summary>
    public interface IUnitDiagnosisItem
    {
        bool Enabled { get; set; }
        IDescriptor Target { get; }
        IDescriptor Result { get; }
        ISlot Slot { get; }
        string Model { get; }
        string Revision { get; }
        bool MountingScuu { get; }
        string Notes { get; }
    }
}
