using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The SMU/AUX selector: each of its channels connects the SMU given to the device, fixed at
    /// the SMU input or idling at the AUX input.
    /// </summary>
    public class SelectorSwitching
    {
        public const int ChannelCount = 2;

        private SelectorController controller;
        private SelectorSwitchingItem[] items;

        public SelectorSwitching(SelectorController controller)
        {
            this.controller = controller;
            items = new SelectorSwitchingItem[ChannelCount];
            for (int i = 0; i < items.Length; i++) { items[i] = new SelectorSwitchingItem(i + 1); }
        }

        public bool Enabled { get; set; }
        public int Count => items.Length;
        public SelectorSwitchingItem this[int index] => items[index];

        /// <summary>
        /// Sets the path of every channel of an enabled selector; a channel without an SMU is
        /// left open. Throws for an error the instrument reports.
        /// </summary>
        public void SetUp()
        {
            if (!Enabled) { return; }
            foreach (SelectorSwitchingItem item in items)
            {
                controller.Switch(item.Channel, item.Unit.Name.Length == 0 ? Erssp.Paths.Open
                    : item.SelectorSwitching == SelectorSwitchingItem.SwitchingOption.AuxBased ? Erssp.Paths.Aux : Erssp.Paths.Smu);
            }
            controller.ThrowOnError();
        }

        /// <summary>
        /// Nothing to hand over: the switching holds no link to the instrument between set-ups.
        /// </summary>
        public void Sync()
        {
        }

        public void Terminate()
        {
        }

        /// <summary>
        /// Nothing to drop either; the channels and Enabled stay as they are.
        /// </summary>
        public void Reset()
        {
        }
    }

    public class SelectorSwitchingItem
    {
        public enum SwitchingOption
        {
            SmuFixed,
            AuxBased,
        }

        private int channel;

        public SelectorSwitchingItem(int channel)
        {
            this.channel = channel;
        }

        /// <summary>
        /// The selector channel, from 1.
        /// </summary>
        public int Channel => channel;
        /// <summary>
        /// The SMU on the channel's SMU input; a VoidResourceDescriptor when there is none.
        /// </summary>
        public IResourceDescriptor Unit { get; set; } = new VoidResourceDescriptor();
        public SwitchingOption SelectorSwitching { get; set; }
    }
}
