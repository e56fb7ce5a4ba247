using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The CMA control of the device capacitance selector: the MFCMU, HV SMU and gate SMU on its
    /// inputs, and the default path it returns to.
    /// </summary>
    public class CmaConfigurator : ICmaConfigurator
    {
        private ISetupContext context;
        private CmaConfiguration configuration = new CmaConfiguration();
        private bool defaultPathEnabled = true;
        private string invalidUnit;

        internal CmaConfigurator(ISetupContext context)
        {
            this.context = context;
        }

        public bool Enabled => configuration.Enabled;
        public IDescriptor HvSmu => new Descriptor(configuration.HvSmuIO);
        public IDescriptor Smu => new Descriptor(configuration.SmuIO);
        /// <summary>
        /// Channel.Null when no MFCMU of the configuration is assigned.
        /// </summary>
        public Channel MfCmuChannel => Resolve(configuration.MfCmuIO) ?? Channel.Null;

        public void Restore(CmaConfiguration configuration) => this.configuration = configuration.Clone();
        public CmaConfiguration Preserve() => configuration.Clone();
        public void SetDefaultPathEnabled(bool enabled) => defaultPathEnabled = enabled;

        /// <summary>
        /// The default path opens every switch of the selector; nothing is sent while it is
        /// disabled.
        /// </summary>
        public void SetDefaultPath()
        {
            if (defaultPathEnabled) { context.Cuio.Write(new Ercmaio()); }
        }

        /// <summary>
        /// Assigns the units the configuration has; a unit it lacks leaves its input free and is
        /// reported by ThrowOperableException.
        /// </summary>
        internal void SetUp()
        {
            string[] names = { configuration.MfCmuIO, configuration.HvSmuIO, configuration.SmuIO };
            Channel[] channels = Array.ConvertAll(names, Resolve);
            int invalid = Array.IndexOf(channels, null);
            invalidUnit = invalid < 0 ? null : names[invalid];
            context.Cuio.Write(new Ercmaa(channels[0] ?? Channel.Null, channels[1] ?? Channel.Null, channels[2] ?? Channel.Null));
            Setup.ThrowOnError(context, null);
        }

        internal void TearDown() => invalidUnit = null;

        internal void ThrowOperableException()
        {
            if (invalidUnit != null) { throw new InvalidResourceDescriptorException(new ResourceDescriptor(invalidUnit)); }
        }

        /// <summary>
        /// Channel.Null for no name, null for a name the configuration lacks.
        /// </summary>
        private Channel Resolve(string name)
        {
            if (name.Length == 0) { return Channel.Null; }
            try
            {
                return context.Configuration.Map[new ResourceDescriptor(name)].Channel;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
