using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// The stored setting of the SMU/AUX selector: whether it is used and, per channel, the SMU
    /// and the switching mode.
    /// </summary>
    [XmlRoot(ElementName = "SelectorPreset", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [Guid("3EED5175-1EB3-4DA2-AEDE-E3925407DA45")]
    public class SelectorPreset : FunctionModule
    {
        private SelectorPresetItem[] items = new SelectorPresetItem[0];

        public SelectorPreset()
        {
        }

        /// <summary>
        /// A snapshot of the switching; AuxBased is stored as IdleAtLimit.
        /// </summary>
        public SelectorPreset(SelectorSwitching switching)
        {
            Enabled = switching.Enabled;
            items = new SelectorPresetItem[switching.Count];
            for (int i = 0; i < items.Length; i++)
            {
                items[i] = new SelectorPresetItem
                {
                    Channel = switching[i].Channel,
                    Unit = switching[i].Unit.Name,
                    SwitchingMode = switching[i].SelectorSwitching == SelectorSwitchingItem.SwitchingOption.AuxBased
                        ? SelectorPresetItem.SwitchingModes.IdleAtLimit : SelectorPresetItem.SwitchingModes.SmuFixed,
                };
            }
        }

        public bool Enabled { get; set; }

        public SelectorPresetItem[] ItemsIO
        {
            get { return items; }
            set { items = value == null ? new SelectorPresetItem[0] : value; }
        }

        /// <summary>
        /// The item of the selector channel; null when there is none.
        /// </summary>
        [XmlIgnore]
        public SelectorPresetItem this[int channel] => Array.Find(items, item => item.Channel == channel);
    }

    public class SelectorPresetItem
    {
        public enum SwitchingModes
        {
            SmuFixed,
            IdleAtLimit,
        }

        public int Channel { get; set; }
        /// <summary>
        /// The SMU by name ("SMU1"); empty for none.
        /// </summary>
        public string Unit { get; set; } = "";
        public SwitchingModes SwitchingMode { get; set; }
    }
}
