using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The mainframe and its units as the instrument reports them. Each unit is named by its kind
    /// and slot (SMU1, CMU8, ...); a slot masked after a failed test is left out of Map, and a
    /// pair of high-current SMUs shows as one dual SMU in the master's place.
    /// </summary>
    public class UnitConfiguration
    {
        private MainFrame mainFrame;
        private List<ChannelUnit> installed = new List<ChannelUnit>();
        private ChannelUnitMap masklessMap;
        private List<Slot> masked = new List<Slot>();
        private Pch pairing = new Pch();
        private ChannelUnitPortCollection retention = new ChannelUnitPortCollection();
        private ChannelUnitPortMap ports;
        private Accessory accessory = new Accessory();

        public UnitConfiguration(IControlUnitIO cuio)
        {
            ports = new ChannelUnitPortMap(retention);
            IdnQR idn = IdnQR.Parse(cuio.QueryAsString(new IdnQ()));
            mainFrame = new MainFrame(idn.Model, idn.Revision);
            UntQR unt = UntQR.Parse(cuio.QueryAsString(new UntQ()));
            for (int i = 0; i < unt.Models.Length; i++)
            {
                if (unt.Models[i] == null) { continue; }
                ChannelUnit unit = CreateUnit(unt.Models[i], Channel.Decode(i + 1), new ModuleSlot(i + 1), unt.Revisions[i]);
                installed.Add(unit);
                ports[unit.Channel] = new ChannelUnitPort(unit.Channel, retention);
            }
            masklessMap = BuildMap();
        }

        public MainFrame MainFrame => mainFrame;
        public ChannelUnitMap MasklessMap => masklessMap;
        /// <summary>
        /// The units of the slots that are not masked.
        /// </summary>
        public ChannelUnitMap Map
        {
            get { lock (masked) { return masklessMap.Without(masked); } }
        }
        public ChannelUnitPortMap Ports => ports;
        public Accessory Accessory => accessory;
        /// <summary>
        /// The ports left biased by measurements, for the next idle to bring down.
        /// </summary>
        public ChannelUnitPortCollection Retention => retention;
        /// <summary>
        /// The installed high-current SMUs, paired or not.
        /// </summary>
        public List<HcSmu> HcSmus => installed.FindAll(unit => unit is HcSmu).ConvertAll(unit => (HcSmu)unit);
        /// <summary>
        /// The installed HVCUs, the units behind the high-voltage current expander.
        /// </summary>
        public List<ChannelUnit> Hvcus => installed.FindAll(unit => unit.Model == "HVCU");
        /// <summary>
        /// The installed UHCUs, the units behind the power fixture.
        /// </summary>
        public List<ChannelUnit> Uhcus => installed.FindAll(unit => unit is Uhcu);

        /// <summary>
        /// A power fixture mainframe whose high current comes from an HCSMU: it has no UHCU.
        /// </summary>
        public bool IsAgB1506A_HC() => IsAgB1506A() && Uhcus.Count == 0;

        /// <summary>
        /// A power fixture mainframe built without the optional units: no CMU for the device
        /// capacitance selector and fewer than four fixture SMUs, so no aux V/I measurement unit.
        /// </summary>
        public bool IsAgB1506A_Hx0() => IsAgB1506A() && GetCmus().Length == 0 && masklessMap.GetSmuDescriptors<PfSmuQualifier>().Count < 4;

        /// <summary>
        /// The units, masked or not, in slot order; a dual SMU stands for its pair.
        /// </summary>
        public ChannelUnit[] GetChannelUnits() => masklessMap.GetChannelUnits();

        /// <summary>
        /// The installed CMUs.
        /// </summary>
        public Cmu[] GetCmus() => installed.FindAll(unit => unit is Cmu).ConvertAll(unit => (Cmu)unit).ToArray();

        public void Mask(Slot slot)
        {
            lock (masked) { if (!masked.Contains(slot)) { masked.Add(slot); } }
        }

        public void Unmask(Slot slot)
        {
            lock (masked) { masked.Remove(slot); }
        }

        /// <summary>
        /// Takes the pairing the instrument was set to; a dissolving Pch leaves no pair.
        /// </summary>
        public void Configure(Pch pairing)
        {
            this.pairing = pairing;
            masklessMap = BuildMap();
        }

        private bool IsAgB1506A() => mainFrame.Model == "B1506A" || mainFrame.Model == "B1506X";

        private ChannelUnitMap BuildMap()
        {
            ChannelUnitMap map = new ChannelUnitMap();
            foreach (ChannelUnit unit in installed)
            {
                if (!pairing.DissolvingAll && unit.Channel.Equals(pairing.Slave)) { continue; }
                ChannelUnit mapped = !pairing.DissolvingAll && unit.Channel.Equals(pairing.Master) ? new DualHcSmu((HcSmu)unit) : unit;
                string slot = ((Slot)unit.Slot).Code.ToString();
                Smu smu = mapped as Smu;
                map.Add(smu != null ? new SmuDescriptor("SMU" + slot, smu.Traits.Qualifier) : mapped is Cmu ? new CmuDescriptor("CMU" + slot) : new ResourceDescriptor(mapped.Model + slot), mapped);
            }
            return map;
        }

        private static ChannelUnit CreateUnit(string model, Channel channel, ModuleSlot slot, string revision)
        {
            switch (model)
            {
                case "HRSMU": return new HrSmu(channel, slot, model, revision);
                case "ASHRSMU": return new AsHrSmu(channel, slot, model, revision);
                case "MPSMU": return new MpSmu(channel, slot, model, revision);
                case "HPSMU": return new HpSmu(channel, slot, model, revision);
                case "HCSMU": return new HcSmu(channel, slot, model, revision);
                case "HVSMU": return new HvSmu(channel, slot, model, revision);
                case "MFCMU": return new MfCmu(channel, slot, model, revision);
                case "PFSMU": return new PfSmu(channel, slot, model, revision);
                case "UHCU":
                case "UHCU500A": return new Uhcu(channel, slot, model, revision);
                case "SPGU": return new Spgu(channel, slot, model, revision);
                default: return new ChannelUnit(channel, slot, model, revision);
            }
        }
    }
}
