using System;
using System.Collections.Generic;
using Agilent.B1500.DataModels;
using System.Globalization;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// Names one SMU, with the qualifier of its kind.
    /// </summary>
    public class SmuDescriptor : ResourceDescriptor, ISmuDescriptor
    {
        private SmuQualifier qualifier;

        // For XML.
        private SmuDescriptor() : base("")
        {
        }

        public SmuDescriptor(string name, SmuQualifier qualifier) : base(name)
        {
            this.qualifier = qualifier;
        }

        /// <summary>
        /// Settable so that the descriptor round-trips through XML.
        /// </summary>
        public SmuQualifier Qualifier
        {
            get { return qualifier; }
            set { qualifier = value; }
        }

        object ISmuDescriptor.Qualifier => qualifier;

        /// <summary>
        /// A descriptor that names no installed SMU.
        /// </summary>
        public static SmuDescriptor CreateVirtual() => new SmuDescriptor("Virtual", new VirtualSmuQualifier());

        /// <summary>
        /// The descriptor an SMU name such as "SMU3" stands for, without a qualifier; throws
        /// ArgumentException for any other text.
        /// </summary>
        public static SmuDescriptor Parse(string name)
        {
            int slot;
            if (name == null || !name.StartsWith("SMU") || !int.TryParse(name.Substring(3), NumberStyles.None, CultureInfo.InvariantCulture, out slot) || slot < 1)
            {
                throw new ArgumentException("Not an SMU name: " + name, nameof(name));
            }
            return new SmuDescriptor(name, null);
        }
    }

    public class SmuDescriptorSet : ISmuDescriptorSet, IDescriptorSet
    {
        private List<SmuDescriptor> items = new List<SmuDescriptor>();

        public SmuDescriptorSet()
        {
        }

        public SmuDescriptorSet(SmuDescriptor[] descriptors)
        {
            items.AddRange(descriptors);
        }

        public int Count => items.Count;
        public SmuDescriptor this[int index] => items[index];
        ISmuDescriptor ISmuDescriptorSet.this[int index] => items[index];
        IDescriptor IDescriptorSet.this[int index] => items[index];

        public void Add(SmuDescriptor descriptor) => items.Add(descriptor);
        public bool Contains(IDescriptor descriptor) => IndexOf(descriptor) >= 0;
        public int IndexOf(IDescriptor descriptor) => items.FindIndex(item => item.Equals(descriptor));
        public SmuDescriptor[] ToArray() => items.ToArray();
    }
}
