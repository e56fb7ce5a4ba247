namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The pulse of one pulse generator output, named by its unit, such as "SPGU9", and the output
    /// number: Delay and Width in s within each period, Base and Peak in V.
    /// </summary>
    public class SpguPulseSetup
    {
        public string SpguName { get; set; }
        public int Output { get; set; } = 1;
        public double Delay { get; set; }
        public double Width { get; set; }
        public double Base { get; set; }
        public double Peak { get; set; }

        public SpguPulseSetup Clone() => (SpguPulseSetup)MemberwiseClone();
    }
}
