using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// The voltage and current up to which SMU outputs may be set.
    /// </summary>
    public interface ISmuOutputSettingLimitsControl
    {
        IQualifiedDouble VoltageSettingLimit { get; set; }
        IQualifiedDouble[] VoltageSettingLimits { get; }
        IQualifiedDouble CurrentSettingLimit { get; set; }
        IQualifiedDouble[] CurrentSettingLimits { get; }
        void Query();
        void Apply();
    }
}
