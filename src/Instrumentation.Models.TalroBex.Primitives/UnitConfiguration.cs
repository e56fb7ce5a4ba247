using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The mainframe and its units as the instrument reports them, with the slots masked after a
    /// failed test left out of Map.
    /// </summary>
    public class UnitConfiguration
    {
        private MainFrame mainFrame;
        private ChannelUnitMap masklessMap = new ChannelUnitMap();
        private List<Slot> masked = new List<Slot>();

        public UnitConfiguration(IControlUnitIO cuio)
        {
            IdnQR idn = IdnQR.Parse(cuio.QueryAsString(new IdnQ()));
            mainFrame = new MainFrame(idn.Model, idn.Revision);
            UntQR unt = UntQR.Parse(cuio.QueryAsString(new UntQ()));
            Dictionary<string, int> ordinals = new Dictionary<string, int>();
            for (int i = 0; i < unt.Models.Length; i++)
            {
                string model = unt.Models[i];
                if (model == null) { continue; }
                string kind = KindOf(model);
                ordinals[kind] = ordinals.TryGetValue(kind, out int n) ? n + 1 : 1;
                ModuleSlot slot = new ModuleSlot(i + 1);
                masklessMap.Add(new ResourceDescriptor(kind + ordinals[kind]), new ChannelUnit(Channel.Decode(i + 1), slot, model, unt.Revisions[i]));
            }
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

        public void Mask(Slot slot)
        {
            lock (masked) { if (!masked.Contains(slot)) { masked.Add(slot); } }
        }

        public void Unmask(Slot slot)
        {
            lock (masked) { masked.Remove(slot); }
        }

        /// <summary>
        /// Every SMU model is named SMU, every CMU model CMU; other units by their model.
        /// </summary>
        private static string KindOf(string model)
        {
            if (model.EndsWith("SMU")) { return "SMU"; }
            if (model.EndsWith("CMU")) { return "CMU"; }
            return model;
        }
    }
}
