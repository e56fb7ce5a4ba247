/*
 * Offset-cancel items for four SMU kinds, each extending ISmuZeroCancelItem. Three of them expose
 * read-only offsets for low current ranges; the dual HC SMU item adds nothing.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    public interface IAsHrSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        /// <summary>
        /// The only settable member. The four offsets below go from 1 nA down to 1 pA in steps of
        /// ten.
        /// </summary>
        bool Omitting1pARange { get; set; }
        IQualifiedDouble Offset1nARange { get; }
        IQualifiedDouble Offset100pARange { get; }
        IQualifiedDouble Offset10pARange { get; }
        IQualifiedDouble Offset1pARange { get; }
    }

    public interface IMpSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        IQualifiedDouble Offset1nARange { get; }
    }

    public interface IHvSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
        IQualifiedDouble Offset1nARange { get; }
    }

    public interface IDualHcSmuIOffsetCancelItem : ISmuZeroCancelItem
    {
    }
}
