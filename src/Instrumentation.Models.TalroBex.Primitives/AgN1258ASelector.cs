using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// An N1258A selector on the digital I/O port. Its output goes to the device from one of its
    /// inputs: the SMU input, whose port drives it, or the HV or HC SMU input, whose ports are
    /// subordinate to it.
    /// </summary>
    public class AgN1258ASelector
    {
        private ISetupContext context;
        private AgN1258ASelectorPreset preset = new AgN1258ASelectorPreset();
        private Channel outputChannel = Channel.Null;
        private Channel[] subordinateChannels = new Channel[0];
        private bool connected;

        public AgN1258ASelector(ISetupContext context, AgN1258ASelectorPreset preset)
        {
            this.context = context;
            Restore(preset);
        }

        public event EventHandler EnabledChanged;
        /// <summary>
        /// Raised when the selector is set up, shut down or loses its communication.
        /// </summary>
        public event EventHandler StatusChanged;
        /// <summary>
        /// Raised before and after a self-test of the selector; nothing here runs one.
        /// </summary>
        public event EventHandler Diagnosing;
        public event EventHandler Diagnosed;

        public bool Enabled => preset.Enabled;
        /// <summary>
        /// The channel of the SMU input while set up, else Channel.Null.
        /// </summary>
        public Channel OutputChannel => outputChannel;
        internal Channel[] SubordinateChannels => subordinateChannels;

        /// <summary>
        /// Puts the digital I/O port into selector control; throws AgN1258ASelectorNotFoundException
        /// when no selector takes it.
        /// </summary>
        public static void Activate(IControlUnitIO cuio)
        {
            cuio.Write(new Ermod(DigitalPortMode.AgN1258ASelectorControl, Switch.On));
            if (!DigitalPortMode.AgN1258ASelectorControl.Test(ErmodQR.Parse(cuio.QueryAsString(new ErmodQ())).Mode))
            {
                throw new AgN1258ASelectorNotFoundException();
            }
        }

        public static void Inactivate(IControlUnitIO cuio)
        {
            cuio.Write(new Ermod(DigitalPortMode.AgN1258ASelectorControl, Switch.Off));
        }

        /// <summary>
        /// Assigns the SMUs to the inputs of an enabled selector. Throws
        /// InvalidResourceDescriptorException for an SMU the configuration lacks.
        /// </summary>
        public void SetUp()
        {
            if (!Enabled) { return; }
            Channel hvSmu = Resolve(preset.HvSmu);
            Channel hcSmu = Resolve(preset.HcSmu);
            Channel smu = Resolve(preset.Smu);
            context.Cuio.Write(new Erhpa { HvSmu = hvSmu, HcSmu = hcSmu, Smu = smu });
            Setup.ThrowOnError(context, null);
            outputChannel = smu;
            subordinateChannels = Array.FindAll(new Channel[] { hvSmu, hcSmu }, channel => !channel.Equals(Channel.Null));
            SetConnected(true);
        }

        /// <summary>
        /// Releases the inputs.
        /// </summary>
        public void Shutdown()
        {
            context.Cuio.Write(new Erhpa());
            outputChannel = Channel.Null;
            subordinateChannels = new Channel[0];
            SetConnected(false);
        }

        /// <summary>
        /// Takes note that the selector cannot be reached; nothing is sent.
        /// </summary>
        public void AbortCommunication() => SetConnected(false);

        public AgN1258ASelectorPreset Preserve() => preset.Clone();

        public void Restore(AgN1258ASelectorPreset preset)
        {
            bool wasEnabled = Enabled;
            this.preset = preset.Clone();
            if (wasEnabled != Enabled) { EnabledChanged?.Invoke(this, EventArgs.Empty); }
        }

        private Channel Resolve(string smu)
        {
            if (string.IsNullOrEmpty(smu)) { return Channel.Null; }
            ResourceDescriptor descriptor = new ResourceDescriptor(smu);
            try
            {
                if (context.Configuration.Map[descriptor] is Smu unit) { return unit.Channel; }
            }
            catch (ArgumentException)
            {
            }
            throw new InvalidResourceDescriptorException(descriptor);
        }

        private void SetConnected(bool connected)
        {
            if (this.connected == connected) { return; }
            this.connected = connected;
            StatusChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
