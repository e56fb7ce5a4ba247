using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The pairing of two high-current SMUs that a preset asks for, set on the instrument and in
    /// the unit configuration.
    /// </summary>
    public class DualHcSmuConfiguration : Setup, IDualSmuConfiguration
    {
        private DualSmuPreset preset;

        public DualHcSmuConfiguration(ISetupContext context) : this(context, new DualSmuPreset())
        {
        }

        public DualHcSmuConfiguration(ISetupContext context, DualSmuPreset preset) : base(context)
        {
            this.preset = preset.Clone();
        }

        public bool Enabled => preset.Enabled;

        /// <summary>
        /// True when master and slave are two different installed high-current SMUs.
        /// </summary>
        public bool Applicable
        {
            get
            {
                List<HcSmu> hcSmus = Context.Configuration.HcSmus;
                return preset.Master != preset.Slave
                    && hcSmus.Exists(smu => smu.Channel.Equals(Channel.Decode(preset.Master)))
                    && hcSmus.Exists(smu => smu.Channel.Equals(Channel.Decode(preset.Slave)));
            }
        }

        public void Preset(DualSmuPreset preset)
        {
            this.preset = preset.Clone();
        }

        public DualSmuPreset ClonePreset() => preset.Clone();

        /// <summary>
        /// Pairs the preset's SMUs; offline only the configuration follows.
        /// </summary>
        public override void SetUp()
        {
            if (!preset.Enabled) { return; }
            Pch pch = CreatePch();
            try
            {
                Context.Cuio.Write(pch);
                ThrowOnError();
            }
            catch (OfflineOperationException)
            {
            }
            Context.Configuration.Configure(pch);
        }

        /// <summary>
        /// True, with the configuration brought in line, when the instrument's pairing is the
        /// preset's.
        /// </summary>
        public bool AlignIfMatching(List<Pch> configuration)
        {
            Pch pch = CreatePch();
            if (!preset.Enabled || configuration.Count != 1 || configuration[0].DissolvingAll
                || !pch.Master.Equals(configuration[0].Master) || !pch.Slave.Equals(configuration[0].Slave))
            {
                return false;
            }
            Context.Configuration.Configure(configuration[0]);
            return true;
        }

        /// <summary>
        /// Takes the instrument's pairing as the preset.
        /// </summary>
        public void Align(List<Pch> configuration)
        {
            Pch pch = configuration.Count > 0 ? configuration[0] : new Pch();
            preset.Enabled = !pch.DissolvingAll;
            if (preset.Enabled)
            {
                preset.Master = pch.Master.Code;
                preset.Slave = pch.Slave.Code;
            }
            Context.Configuration.Configure(pch);
        }

        private Pch CreatePch() => new Pch(Channel.Decode(preset.Master), Channel.Decode(preset.Slave));
    }
}
