/*
 * Describes an impedance as a primary and a secondary element. Each element has a name, a settable
 * value, a unit, and the lowest and highest value allowed.
 */
using Agilent.B1500.DataModels;
using CorrTraits = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CorrTraits;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface
{
    /// <summary>
    /// An impedance given by two elements, such as a capacitance with a parallel conductance.
    /// </summary>
    public interface ITwoElementsModel
    {
        IDescriptor ModelType { get; }
        /// <summary>
        /// The same model as ModelType, given as a CorrTraits.Models value instead of a descriptor.
        /// </summary>
        CorrTraits.Models ModelCode { get; }
        string PrimaryName { get; }
        /// <summary>
        /// Primary and Secondary are the only settable members; their Min and Max properties give
        /// the allowed range.
        /// </summary>
        IQualifiedDouble Primary { get; set; }
        IQualifiedDouble MinPrimary { get; }
        IQualifiedDouble MaxPrimary { get; }
        PhysicalUnit PrimaryUnit { get; }
        string SecondaryName { get; }
        IQualifiedDouble Secondary { get; set; }
        IQualifiedDouble MinSecondary { get; }
        IQualifiedDouble MaxSecondary { get; }
        PhysicalUnit SecondaryUnit { get; }
    }
}
