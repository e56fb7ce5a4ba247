using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The ports of the units a measurement uses, named by Units, such as "SMU1".
    /// </summary>
    public class MultiChannelPortSetup : Setup, IMultiChannelPortSetup
    {
        public string[] Units { get; set; } = new string[0];

        /// <summary>
        /// Connects the ports.
        /// </summary>
        public override void SetUp()
        {
            foreach (ChannelUnitPort port in GetWrappedPorts()) { port.Activate(Context.Cuio); }
        }

        /// <summary>
        /// Keeps the ports in the context's retention, so that the next idle brings them down.
        /// </summary>
        public void Retain()
        {
            foreach (ChannelUnitPort port in GetPorts()) { port.Retain(); }
        }

        /// <summary>
        /// Brings the outputs down to 0 V; written behind the trigger, it acts when the
        /// measurement ends.
        /// </summary>
        public void SetDown()
        {
            foreach (ChannelUnitPort port in GetWrappedPorts()) { port.Damp(Context.Cuio); }
        }

        /// <summary>
        /// Idles the ports after a measurement that leaves no output on.
        /// </summary>
        public void Stabilize()
        {
            foreach (ChannelUnitPort port in GetWrappedPorts()) { port.Idle(Context.Cuio); }
        }

        public override object Clone()
        {
            MultiChannelPortSetup copy = (MultiChannelPortSetup)base.Clone();
            copy.Units = (string[])Units.Clone();
            return copy;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for a unit not installed or masked.
        /// </summary>
        private List<ChannelUnitPort> GetPorts()
        {
            List<ChannelUnitPort> ports = new List<ChannelUnitPort>();
            foreach (string unit in Units)
            {
                ports.Add(Context.Configuration.Ports[Context.Configuration.Map[new ResourceDescriptor(unit)].Channel]);
            }
            return ports;
        }

        private List<ChannelUnitPort> GetWrappedPorts()
        {
            SelectorPortWrapperCollector wrapper = Context.Configuration.Accessory.SelectorPortMapProvider.Create();
            return GetPorts().ConvertAll(wrapper.Wrap);
        }
    }
}
