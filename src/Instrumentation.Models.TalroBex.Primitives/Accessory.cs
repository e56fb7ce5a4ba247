namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The accessories between the ports and the device.
    /// </summary>
    public class Accessory
    {
        private SelectorPortMapProvider selectorPortMapProvider = new SelectorPortMapProvider();

        public SelectorPortMapProvider SelectorPortMapProvider => selectorPortMapProvider;
    }

    /// <summary>
    /// Makes the collector that puts each port behind the selector it goes through.
    /// </summary>
    public class SelectorPortMapProvider
    {
        public SelectorPortWrapperCollector Create() => new SelectorPortWrapperCollector();
    }

    public class SelectorPortWrapperCollector
    {
        /// <summary>
        /// The port as the selector drives it; a port behind no selector is driven directly.
        /// </summary>
        public ChannelUnitPort Wrap(ChannelUnitPort port) => port;

        /// <summary>
        /// True for a port driven through another port's selector; a port behind no selector is not.
        /// </summary>
        public bool IsSubordinate(ChannelUnitPort port) => false;
    }

    /// <summary>
    /// A selector port switched through the AUX path.
    /// </summary>
    public class AuxBasedSelectorPort
    {
    }
}
