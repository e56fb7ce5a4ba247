/*
 * Keeps CMU descriptors in a list in the order added, duplicates included, and reads them back by
 * index.
 */
using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    public class CmuDescriptorSet
    {
        private List<CmuDescriptor> items = new List<CmuDescriptor>();

        public int Count => items.Count;
        /// <summary>
        /// An index outside 0 to Count - 1 throws ArgumentOutOfRangeException from the list.
        /// </summary>
        public CmuDescriptor this[int index] => items[index];

        public void Add(CmuDescriptor descriptor) => items.Add(descriptor);
    }
}
