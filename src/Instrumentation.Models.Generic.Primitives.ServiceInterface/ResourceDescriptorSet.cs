/*
 * An ordered list of unit descriptors, read-only through the interface. Add appends without
 * checks, and the indexer throws outside 0 to Count - 1.
 */
using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    public interface IResourceDescriptorSet
    {
        int Count { get; }
        IResourceDescriptor this[int index] { get; }
    }

    public class ResourceDescriptorSet : IResourceDescriptorSet
    {
        private List<IResourceDescriptor> items = new List<IResourceDescriptor>();

        public int Count => items.Count;
        public IResourceDescriptor this[int index] => items[index];

        public void Add(IResourceDescriptor descriptor) => items.Add(descriptor);
    }
}
