using System.Collections.Generic;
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
    }

    public class SmuDescriptorSet : ISmuDescriptorSet
    {
        private List<ISmuDescriptor> items = new List<ISmuDescriptor>();

        public int Count => items.Count;
        public ISmuDescriptor this[int index] => items[index];

        public void Add(ISmuDescriptor descriptor) => items.Add(descriptor);
    }
}
