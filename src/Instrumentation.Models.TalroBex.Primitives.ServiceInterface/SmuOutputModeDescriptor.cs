/*
 * Defines the four output modes an SMU can force as shared instances, and builds sets of them that
 * the SMU kinds return as their output modes.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// What an SMU can force: a voltage or a current, DC or pulsed.
    /// </summary>
    public class SmuOutputModeDescriptor : Descriptor
    {
        public static readonly SmuOutputModeDescriptor V = new SmuOutputModeDescriptor("V");
        public static readonly SmuOutputModeDescriptor I = new SmuOutputModeDescriptor("I");
        public static readonly SmuOutputModeDescriptor VPulse = new SmuOutputModeDescriptor("VPulse");
        public static readonly SmuOutputModeDescriptor IPulse = new SmuOutputModeDescriptor("IPulse");

        /// <summary>
        /// Private, so the four fields above are the only instances.
        /// </summary>
        private SmuOutputModeDescriptor(string name) : base(name)
        {
        }

        /// <summary>
        /// Adds the modes in the order given and builds a new set on each call; no arguments gives
        /// an empty set.
        /// </summary>
        public static DescriptorSet Set(params SmuOutputModeDescriptor[] modes)
        {
            DescriptorSet set = new DescriptorSet();
            foreach (SmuOutputModeDescriptor mode in modes) { set.Add(mode); }
            return set;
        }
    }
}
