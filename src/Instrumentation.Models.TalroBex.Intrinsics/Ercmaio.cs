namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the path of the device capacitance selector and the standard at its end (the
    /// built-in fixed open or short, or None for the device); without parameters every switch
    /// opens.
    /// </summary>
    public class Ercmaio : Command
    {
        public enum CmhlOption { None = 0, HplKplHpr = 1, HprKpr = 2, HcKc = 3, Hcl_Kcl = 4, HclKplHpr = 5, HclHcl = 6 }

        public enum AcgsOption { None = 0, GndSw = 100, Disconnect = 200, Connect = 300, HcKc = 400, HgKg = 500, HgrKgr = 600, HplKpl = 909 }

        public enum BiasOption { None = 0, HplLpr = 1, HplMpr = 2, Bias1 = 3, HprKpr = 4, HprLpr = 5, Hcl_Kcl = 6, HcKc = 7, HclLpr = 8, Lpr = 9, HclMpr = 10, Mpr = 11, HclHcl = 12 }

        public enum CorrOption { None = 0, FixedOpen = 1, FixedShort = 2 }

        private object[] parameters = new object[0];

        public Ercmaio() : base("ERCMAIO")
        {
        }

        public Ercmaio(CmhlOption cmhl, AcgsOption acgs, BiasOption bias, CorrOption corr) : this()
        {
            parameters = new object[] { cmhl, acgs, bias, corr };
        }

        protected override object[] GetParameters() => parameters;
    }

    public class ErcmaioQ : Command
    {
        public ErcmaioQ() : base("ERCMAIO?")
        {
        }
    }

    /// <summary>
    /// The reply <c>cmhl,acgs,bias,corr</c>.
    /// </summary>
    public class ErcmaioQR
    {
        private int[] codes;

        private ErcmaioQR(int[] codes)
        {
            this.codes = codes;
        }

        public int Cmhl => codes[0];
        public int Acgs => codes[1];
        public int Bias => codes[2];
        public int Corr => codes[3];

        public static ErcmaioQR Parse(string response) => new ErcmaioQR(ErcmaaQR.ParseIntegers(response, 4));
    }

    /// <summary>
    /// Sets the guard of the device capacitance selector's path.
    /// </summary>
    public class Ercmagrd : Command
    {
        public enum GuardOption { Connected = 0, Guard1 = 1, Guard2 = 2 }

        private GuardOption guard;

        public Ercmagrd(GuardOption guard) : base("ERCMAGRD")
        {
            this.guard = guard;
        }

        protected override object[] GetParameters() => new object[] { guard };
    }

    public class ErcmagrdQ : Command
    {
        public ErcmagrdQ() : base("ERCMAGRD?")
        {
        }
    }
}
