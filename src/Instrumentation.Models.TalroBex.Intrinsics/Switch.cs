using System.Collections.ObjectModel;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// An on/off command parameter, sent as 1 or 0.
    /// </summary>
    public class Switch
    {
        public static readonly Switch On = new Switch(1);
        public static readonly Switch Off = new Switch(0);
        /// <summary>
        /// Every setting, Off first.
        /// </summary>
        public static readonly ReadOnlyCollection<Switch> Set = new ReadOnlyCollection<Switch>(new Switch[] { Off, On });

        private int code;

        private Switch(int code)
        {
            this.code = code;
        }

        public override string ToString() => code.ToString();
    }
}
