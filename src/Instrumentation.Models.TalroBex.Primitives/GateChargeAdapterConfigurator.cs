using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Configures the gate-charge adapter: its inputs take the SMUs set, and its path is the device
    /// under test except while a reference is calibrated.
    /// </summary>
    public class GateChargeAdapterConfigurator : Setup, IGateChargeAdapterConfigurator, IGateChargeMeasurement
    {
        private GateChargeAdapterConfiguration configuration = new GateChargeAdapterConfiguration();
        private GateChargeAdapterCalibrationSet calibration;
        private bool setUp;

        public GateChargeAdapterConfigurator(ISetupContext context) : base(context)
        {
            calibration = new GateChargeAdapterCalibrationSet(context);
        }

        public GateChargeAdapterCalibrationSet Calibration => calibration;
        /// <summary>
        /// The gate-charge measurement runs through the adapter as this configurator set it up.
        /// </summary>
        public IGateChargeMeasurement Measurement => this;

        public GateChargeAdapterConfiguration Preserve() => configuration.Clone();

        public void Restore(GateChargeAdapterConfiguration configuration)
        {
            this.configuration = configuration.Clone();
        }

        /// <summary>
        /// Assigns the inputs and sets the default path; throws InvalidResourceDescriptorException
        /// for an SMU not in the configuration.
        /// </summary>
        public override void SetUp()
        {
            setUp = false;
            Context.Cuio.Write(new Ergca
            {
                GateSmu = ChannelOf(configuration.GateSmu),
                HvSmu = ChannelOf(configuration.HvSmu),
                UhcuHcSmu = ChannelOf(configuration.UhcuHcSmu),
                CurrentLoadControl = ChannelOf(configuration.CurrentLoadControl),
            });
            ThrowOnError();
            setUp = true;
            SetDefaultPath();
        }

        /// <summary>
        /// Returns a set-up adapter to the device under test, unless a reference is being
        /// calibrated.
        /// </summary>
        public void SetDefaultPath()
        {
            if (!setUp || calibration.Running(configuration.Adapter)) { return; }
            Context.Cuio.Write(new Ergcp { Path = Ergcp.Paths.Default });
        }
    }
}
