using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The units by their resource descriptors, in slot order.
    /// </summary>
    public class ChannelUnitMap
    {
        private List<IResourceDescriptor> descriptors = new List<IResourceDescriptor>();
        private List<ChannelUnit> units = new List<ChannelUnit>();

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a descriptor the map does not hold.
        /// </summary>
        public ChannelUnit this[IResourceDescriptor descriptor]
        {
            get
            {
                int index = descriptors.IndexOf(descriptor);
                if (index < 0) { throw new ArgumentOutOfRangeException(nameof(descriptor), descriptor, "No such unit."); }
                return units[index];
            }
        }

        public ResourceDescriptorSet GetResourceDescriptors()
        {
            ResourceDescriptorSet set = new ResourceDescriptorSet();
            foreach (IResourceDescriptor descriptor in descriptors) { set.Add(descriptor); }
            return set;
        }

        public ISmuDescriptorSet SmuDescriptors => GetSmuDescriptors();

        public SmuDescriptorSet GetSmuDescriptors()
        {
            SmuDescriptorSet set = new SmuDescriptorSet();
            foreach (IResourceDescriptor descriptor in descriptors)
            {
                if (descriptor is SmuDescriptor smu) { set.Add(smu); }
            }
            return set;
        }

        /// <summary>
        /// The SMUs whose kind has the qualifier given, in slot order.
        /// </summary>
        public SmuDescriptorSet GetSmuDescriptors<TQualifier>() => new SmuDescriptorSet(Array.FindAll(GetSmuDescriptors().ToArray(), smu => smu.Qualifier is TQualifier));

        internal ChannelUnit[] GetChannelUnits() => units.ToArray();

        /// <summary>
        /// The SMUs not wired through an SCUU; no unit of this configuration reports one, so every
        /// SMU.
        /// </summary>
        public List<SmuDescriptor> GetScuuIndependentSmuDescriptors() => descriptors.FindAll(d => d is SmuDescriptor).ConvertAll(d => (SmuDescriptor)d);

        internal void Add(IResourceDescriptor descriptor, ChannelUnit unit)
        {
            descriptors.Add(descriptor);
            units.Add(unit);
        }

        /// <summary>
        /// A copy without the units that sit in any of the slots given.
        /// </summary>
        internal ChannelUnitMap Without(ICollection<Intrinsics.Slot> slots)
        {
            ChannelUnitMap map = new ChannelUnitMap();
            for (int i = 0; i < units.Count; i++)
            {
                if (!slots.Contains((Intrinsics.Slot)units[i].Slot)) { map.Add(descriptors[i], units[i]); }
            }
            return map;
        }
    }
}
