namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of one N1258A selector: whether it is used and the SMU on each of its
    /// inputs, by name ("SMU3"), empty for a free input.
    /// </summary>
    public class AgN1258ASelectorPreset
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// The SMU whose port drives the selector's output.
        /// </summary>
        public string Smu { get; set; } = "";
        public string HvSmu { get; set; } = "";
        public string HcSmu { get; set; } = "";

        internal AgN1258ASelectorPreset Clone() => (AgN1258ASelectorPreset)MemberwiseClone();
    }
}
