namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// A stored pairing of two high-current SMUs by their channel numbers.
    /// </summary>
    public class DualSmuPreset
    {
        public bool Enabled { get; set; }
        public int Master { get; set; }
        public int Slave { get; set; }

        public DualSmuPreset Clone() => (DualSmuPreset)MemberwiseClone();
    }
}
