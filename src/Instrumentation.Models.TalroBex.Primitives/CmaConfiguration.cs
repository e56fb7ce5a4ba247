using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The stored setting of the selector's CMA control: whether it is used and the units on its
    /// inputs, by name ("CMU8"), empty for a free input.
    /// </summary>
    public class CmaConfiguration
    {
        public bool Enabled { get; set; }
        public string MfCmuIO { get; set; } = "";
        public string HvSmuIO { get; set; } = "";
        /// <summary>
        /// The SMU on the gate input.
        /// </summary>
        public string SmuIO { get; set; } = "";

        /// <summary>
        /// Null frees the input.
        /// </summary>
        [XmlIgnore]
        public IResourceDescriptor MfCmu { set { MfCmuIO = NameOf(value); } }
        [XmlIgnore]
        public IResourceDescriptor HvSmu { set { HvSmuIO = NameOf(value); } }
        [XmlIgnore]
        public IResourceDescriptor Smu { set { SmuIO = NameOf(value); } }

        internal CmaConfiguration Clone() => (CmaConfiguration)MemberwiseClone();

        private static string NameOf(IResourceDescriptor descriptor) => descriptor == null ? "" : descriptor.Name;
    }

    /// <summary>
    /// The stored setting of the selector's path calibration: the file of its table, empty for
    /// the default file.
    /// </summary>
    public class CmaCalibrationConfiguration
    {
        public string CalibrationFile { get; set; } = "";

        internal CmaCalibrationConfiguration Clone() => (CmaCalibrationConfiguration)MemberwiseClone();
    }
}
