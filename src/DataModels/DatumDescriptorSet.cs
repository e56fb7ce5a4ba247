using System;
using System.Collections.Generic;

namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// The data columns a measurement offers or has selected, in order; no name is in it twice.
    /// </summary>
    public class DatumDescriptorSet
    {
        private List<DatumDescriptor> items = new List<DatumDescriptor>();

        public int Count => items.Count;
        public DatumDescriptor this[int index] => items[index];

        /// <summary>
        /// Throws ArgumentException when a column of the same name is in the set.
        /// </summary>
        public void Add(DatumDescriptor descriptor)
        {
            if (items.Contains(descriptor)) { throw new ArgumentException("The data name " + descriptor.Name + " is given twice.", nameof(descriptor)); }
            items.Add(descriptor);
        }

        public int IndexOf(DatumDescriptor descriptor) => items.IndexOf(descriptor);

        /// <summary>
        /// Removes every column of the other set.
        /// </summary>
        public void Remove(DatumDescriptorSet other) => items.RemoveAll(item => other.IndexOf(item) >= 0);

        public DatumDescriptorSet Clone()
        {
            DatumDescriptorSet copy = new DatumDescriptorSet();
            copy.items.AddRange(items);
            return copy;
        }
    }
}
