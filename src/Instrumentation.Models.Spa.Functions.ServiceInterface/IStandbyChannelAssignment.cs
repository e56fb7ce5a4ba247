using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface
{
    /// <summary>
    /// What one SMU forces while it stands by: a voltage (V mode) or a current (I mode), with the
    /// compliance of the other.
    /// </summary>
    public interface IStandbyChannelAssignment
    {
        IDescriptor Unit { get; set; }
        IDescriptorSet Units { get; }
        IDescriptor Mode { get; set; }
        IDescriptorSet Modes { get; }
        IQualifiedDouble Source { get; set; }
        IQualifiedDouble[] Sources { get; }
        string SourceUnit { get; }
        IQualifiedDouble Compliance { get; set; }
        IQualifiedDouble[] Compliances { get; }
        string ComplianceUnit { get; }
        bool Standby { get; set; }
        bool CanStandby { get; }

        void Verify();
    }
}
