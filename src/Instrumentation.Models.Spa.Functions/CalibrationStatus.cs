/*
 * Three shared result descriptors. Descriptors compare by name, so any result named "PASS" equals
 * Pass.
 */
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// The results a calibration item shows.
    /// </summary>
    public static class CalibrationStatus
    {
        public static readonly IDescriptor None = new Descriptor("----", "Not calibrated yet.");
        public static readonly IDescriptor Pass = new Descriptor("PASS", "Calibration passed.");
        public static readonly IDescriptor Fail = new Descriptor("FAIL", "Calibration failed.");
    }
}
