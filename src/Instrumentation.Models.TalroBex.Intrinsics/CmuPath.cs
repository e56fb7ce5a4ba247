using Agilent.B1500.Instrumentation.Models.Generic.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// The signal path between a CMU and the device, by the code the instrument reports.
    /// </summary>
    public class CmuPath : IntegralAsciiCommandParameter
    {
        /// <summary>
        /// The cable with an extension of the user's.
        /// </summary>
        public static readonly CmuPath CableUserExtension = new CmuPath(3);

        private CmuPath(int code) : base(code)
        {
        }

        public static CmuPath Decode(int code) => new CmuPath(code);
    }
}
