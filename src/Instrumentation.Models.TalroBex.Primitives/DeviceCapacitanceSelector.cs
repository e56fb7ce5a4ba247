using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The device capacitance selector on the digital I/O port: its CMA control and its path
    /// calibration.
    /// </summary>
    public class DeviceCapacitanceSelector : IDeviceCapacitanceSelector
    {
        private ISetupContext context;
        private CmaConfigurator cma;
        private CmaCalibration calibration;

        public DeviceCapacitanceSelector(ISetupContext context)
        {
            this.context = context;
            cma = new CmaConfigurator(context);
            calibration = new CmaCalibration(context);
        }

        public CmaConfigurator Cma => cma;
        public CmaCalibration Calibration => calibration;

        /// <summary>
        /// Assigns the units and loads the calibration table of a port in CMA control; throws
        /// DeviceCapacitanceSelectorNotFoundException when no selector took the port.
        /// </summary>
        public void SetUp()
        {
            if (!DigitalPortMode.CmaControl.Test(ErmodQR.Parse(context.Cuio.QueryAsString(new ErmodQ())).Mode))
            {
                throw new DeviceCapacitanceSelectorNotFoundException();
            }
            cma.SetUp();
            calibration.SetUp();
        }

        /// <summary>
        /// Drops what the last SetUp found; the port leaving CMA control frees the selector.
        /// </summary>
        public void TearDown()
        {
            cma.TearDown();
            calibration.TearDown();
        }

        /// <summary>
        /// Throws InvalidResourceDescriptorException for a unit of the setting that the last
        /// SetUp did not find.
        /// </summary>
        public void ThrowOperableException() => cma.ThrowOperableException();
    }
}
