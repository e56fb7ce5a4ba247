/*
 * Keeps descriptors in insertion order and hands them out read-only through IDescriptorSet.
 * Lookups use descriptor equality, so two Descriptor objects with the same name match, and IndexOf
 * returns the first.
 */
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
    public interface IDescriptorSet
    {
        int Count { get; }
        IDescriptor this[int index] { get; }
        bool Contains(IDescriptor descriptor);
        int IndexOf(IDescriptor descriptor);
    }

    /// <summary>
    /// An ordered list of descriptors, searched by descriptor equality.
    /// </summary>
    public class DescriptorSet : IDescriptorSet
    {
        private List<IDescriptor> items = new List<IDescriptor>();

        public int Count => items.Count;
        public IDescriptor this[int index] => items[index];

        /// <summary>
        /// Nothing is checked on Add, so duplicates are kept.
        /// </summary>
        public void Add(IDescriptor descriptor) => items.Add(descriptor);
        public bool Contains(IDescriptor descriptor) => items.Contains(descriptor);
        public int IndexOf(IDescriptor descriptor) => items.IndexOf(descriptor);
    }
}
