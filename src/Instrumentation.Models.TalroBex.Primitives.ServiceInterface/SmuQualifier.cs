namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// Tells the kind of an SMU; its text is the kind's name.
    /// </summary>
    public abstract class SmuQualifier
    {
        private string name;

        protected SmuQualifier(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    public interface IAsHrSmuQualifier { }

    public class HrSmuQualifier : SmuQualifier { public HrSmuQualifier() : base("HRSMU") { } }
    public class AsHrSmuQualifier : SmuQualifier, IAsHrSmuQualifier { public AsHrSmuQualifier() : base("ASHRSMU") { } }
    public class MpSmuQualifier : SmuQualifier { public MpSmuQualifier() : base("MPSMU") { } }
    public class HpSmuQualifier : SmuQualifier { public HpSmuQualifier() : base("HPSMU") { } }
    public class HcSmuQualifier : SmuQualifier { public HcSmuQualifier() : base("HCSMU") { } }
    public class DualHcSmuQualifier : SmuQualifier { public DualHcSmuQualifier() : base("DHCSMU") { } }
    public class HvSmuQualifier : SmuQualifier { public HvSmuQualifier() : base("HVSMU") { } }
}
