/*
 * Names each kind of SMU for the descriptors that carry it and for XML. Each kind is a subclass
 * that passes its text to the base, and the XmlInclude list lets the serializer write and read any
 * subclass where a SmuQualifier is declared. Only the virtual kind overrides the output modes;
 * every other kind keeps the four the base offers.
 */
using System.Xml.Serialization;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// Tells the kind of an SMU; its text is the kind's name.
    /// </summary>
    [XmlType(Namespace = XmlNamespace)]
    [XmlInclude(typeof(HrSmuQualifier)), XmlInclude(typeof(AsHrSmuQualifier)), XmlInclude(typeof(MpSmuQualifier)), XmlInclude(typeof(HpSmuQualifier))]
    [XmlInclude(typeof(HcSmuQualifier)), XmlInclude(typeof(DualHcSmuQualifier)), XmlInclude(typeof(HvSmuQualifier)), XmlInclude(typeof(VirtualSmuQualifier))]
    [XmlInclude(typeof(PfSmuQualifier)), XmlInclude(typeof(UhcuQualifier)), XmlInclude(typeof(Uhcu500AQualifier))]
    public abstract class SmuQualifier
    {
        // The XML namespace of every kind, so that a descriptor in any document names its kind.
        public const string XmlNamespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface";

        /// <summary>
        /// Set once by the constructor and returned by ToString, so the text is fixed for each
        /// kind.
        /// </summary>
        private string name;

        /// <summary>
        /// Each subclass calls this from a public parameterless constructor with its kind's name;
        /// the XML serializer needs that constructor to create the subclass.
        /// </summary>
        protected SmuQualifier(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// The output modes of the kind: voltage and current, DC and pulsed.
        /// </summary>
        [XmlIgnore]
        public virtual IDescriptorSet OutputModes => SmuOutputModeDescriptor.Set(SmuOutputModeDescriptor.V, SmuOutputModeDescriptor.I, SmuOutputModeDescriptor.VPulse, SmuOutputModeDescriptor.IPulse);

        /// <summary>
        /// The text of the kind, such as "HRSMU" for HrSmuQualifier.
        /// </summary>
        public override string ToString() => name;
    }

    /// <summary>
    /// Marker interfaces that only AsHrSmuQualifier and VirtualSmuQualifier implement, so code can
    /// test a qualifier for those two kinds by interface.
    /// </summary>
    public interface IAsHrSmuQualifier { }
    public interface IVirtualSmuQualifier { }

    /// <summary>
    /// Each kind repeats the base's namespace, so all qualifier types share one XML namespace.
    /// </summary>
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class HrSmuQualifier : SmuQualifier { public HrSmuQualifier() : base("HRSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class AsHrSmuQualifier : SmuQualifier, IAsHrSmuQualifier { public AsHrSmuQualifier() : base("ASHRSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class MpSmuQualifier : SmuQualifier { public MpSmuQualifier() : base("MPSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class HpSmuQualifier : SmuQualifier { public HpSmuQualifier() : base("HPSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class HcSmuQualifier : SmuQualifier { public HcSmuQualifier() : base("HCSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class DualHcSmuQualifier : SmuQualifier { public DualHcSmuQualifier() : base("DHCSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class HvSmuQualifier : SmuQualifier { public HvSmuQualifier() : base("HVSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class PfSmuQualifier : SmuQualifier { public PfSmuQualifier() : base("PFSMU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class UhcuQualifier : SmuQualifier { public UhcuQualifier() : base("UHCU") { } }
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class Uhcu500AQualifier : SmuQualifier { public Uhcu500AQualifier() : base("UHCU500A") { } }

    /// <summary>
    /// The kind of an SMU that is not installed; it offers the DC modes only.
    /// </summary>
    [XmlType(Namespace = SmuQualifier.XmlNamespace)]
    public class VirtualSmuQualifier : SmuQualifier, IVirtualSmuQualifier
    {
        /// <summary>
        /// Its text "Virtual" matches the name SmuDescriptor.CreateVirtual gives its descriptor.
        /// </summary>
        public VirtualSmuQualifier() : base("Virtual") { }

        public override IDescriptorSet OutputModes => SmuOutputModeDescriptor.Set(SmuOutputModeDescriptor.V, SmuOutputModeDescriptor.I);
    }
}
