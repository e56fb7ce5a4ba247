using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    /// <summary>
    /// Names one unit of the instrument, such as "SMU1".
    /// </summary>
    public interface IResourceDescriptor : IDescriptor
    {
    }

    public class ResourceDescriptor : Descriptor, IResourceDescriptor
    {
        public ResourceDescriptor(string name) : base(name)
        {
        }
    }

    /// <summary>
    /// Names no unit; its name is empty.
    /// </summary>
    public class VoidResourceDescriptor : ResourceDescriptor
    {
        public VoidResourceDescriptor() : base("")
        {
        }
    }
}
