namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Aborts the operation in progress.
    /// </summary>
    public class Ab : Command
    {
        public Ab() : base("AB")
        {
        }
    }

    /// <summary>
    /// Clears the instrument's output buffer.
    /// </summary>
    public class Bc : Command
    {
        public Bc() : base("BC")
        {
        }
    }

    /// <summary>
    /// Enters (On) or leaves (Off) the extended command mode that the service commands need.
    /// </summary>
    public class Ext : Command
    {
        public Ext(Switch mode) : base("EXT")
        {
            Mode = mode;
        }

        public Switch Mode { get; set; }

        protected override object[] GetParameters() => new object[] { Mode };
    }
}
