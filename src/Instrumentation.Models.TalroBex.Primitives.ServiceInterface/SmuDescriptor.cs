using System;
using System.Collections.Generic;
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
        private object qualifier;

        public SmuDescriptor(string name, object qualifier) : base(name)
        {
            this.qualifier = qualifier;
        }

        public object Qualifier => qualifier;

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

    public class SmuDescriptorSet : ISmuDescriptorSet
    {
        private List<ISmuDescriptor> items = new List<ISmuDescriptor>();

        public int Count => items.Count;
        public ISmuDescriptor this[int index] => items[index];

        public void Add(ISmuDescriptor descriptor) => items.Add(descriptor);
    }
}
