using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The impedance model the CMU measures in; its data are the model's primary and secondary
    /// parameter, such as "Cp" and "G".
    /// </summary>
    public class CmuImpedanceModeSetup : Setup, ICmuImpedanceModeSetup
    {
        public CorrTraits.Models Setting { get; set; } = CorrTraits.Models.CapacitanceAndConductanceInParallel;

        public override void SetUp() => Context.Cuio.Write(new Imp { Mode = Setting });

        public void CollectData(DatumDescriptorSet set)
        {
            foreach (string name in GetNames(Setting)) { set.Add(new DatumDescriptor(name)); }
        }

        /// <summary>
        /// The names of the primary and the secondary parameter of the model.
        /// </summary>
        public static string[] GetNames(CorrTraits.Models setting)
        {
            switch (setting)
            {
                case CorrTraits.Models.ResistanceAndReactance: return new[] { "R", "X" };
                case CorrTraits.Models.ConductanceAndSusceptance: return new[] { "G", "B" };
                case CorrTraits.Models.CapacitanceAndConductanceInParallel: return new[] { "Cp", "G" };
                case CorrTraits.Models.InductanceAndResistanceInSeries: return new[] { "Ls", "Rs" };
                default: throw new ArgumentOutOfRangeException(nameof(setting), setting, "No such impedance model.");
            }
        }
    }
}
