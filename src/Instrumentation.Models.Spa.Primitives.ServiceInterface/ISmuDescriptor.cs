using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    /// <summary>
    /// Names one SMU; the qualifier tells its kind.
    /// </summary>
    public interface ISmuDescriptor : IResourceDescriptor
    {
        object Qualifier { get; }
    }

    public interface ISmuDescriptorSet
    {
        int Count { get; }
        ISmuDescriptor this[int index] { get; }
    }
}
