using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    // The offset cancel items whose files see this namespace rather than the functions' one.
    public interface IHcSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
    }

    public interface IHpSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        IQualifiedDouble Offset1nARange { get; }
    }

    public interface IHrSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        IQualifiedDouble Offset1nARange { get; }
        IQualifiedDouble Offset100pARange { get; }
        IQualifiedDouble Offset10pARange { get; }
    }
}
