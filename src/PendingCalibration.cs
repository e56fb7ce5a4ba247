namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    // Holds the place of Calibration.cs and RegularCalibration.cs, which the calibration issue
    // joins, with only what StandbyChannelControl reads; this file goes when they join.
    public class Calibration
    {
        private RegularCalibration automation = new RegularCalibration();

        public bool Calibrating => false;
        public RegularCalibration Automation => automation;
    }

    public class RegularCalibration
    {
        public bool Suspend() => true;
    }
}
