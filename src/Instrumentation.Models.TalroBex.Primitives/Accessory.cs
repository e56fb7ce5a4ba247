using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The accessories between the ports and the device.
    /// </summary>
    public class Accessory
    {
        private SelectorPortMapProvider selectorPortMapProvider = new SelectorPortMapProvider();

        public SelectorPortMapProvider SelectorPortMapProvider => selectorPortMapProvider;
        /// <summary>
        /// The setting of the N1258A status LED; null, as any value not in Switch.Set, lights it.
        /// </summary>
        public Switch LedSwitch { get; set; }
    }

    /// <summary>
    /// Makes the collector that puts each port behind the selector it goes through.
    /// </summary>
    public class SelectorPortMapProvider
    {
        /// <summary>
        /// The N1258A selector set up now; null when there is none.
        /// </summary>
        public AgN1258ASelectorPortWrapperProvider AgN1258A { get; set; }

        public SelectorPortWrapperCollector Create() => new SelectorPortWrapperCollector(AgN1258A);
    }

    public class SelectorPortWrapperCollector
    {
        private AgN1258ASelectorPortWrapperProvider agN1258A;

        public SelectorPortWrapperCollector(AgN1258ASelectorPortWrapperProvider agN1258A)
        {
            this.agN1258A = agN1258A;
        }

        /// <summary>
        /// The port as the selector drives it; a port behind no selector is driven directly.
        /// </summary>
        public ChannelUnitPort Wrap(ChannelUnitPort port) => agN1258A == null ? port : agN1258A.Wrap(port);

        /// <summary>
        /// True for a port that reaches the device only through another port's selector output.
        /// </summary>
        public bool IsSubordinate(ChannelUnitPort port) => agN1258A != null && agN1258A.IsSubordinate(port);
    }

    /// <summary>
    /// A selector port switched through the AUX path.
    /// </summary>
    public class AuxBasedSelectorPort
    {
    }
}
