namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// The switch settings of the device capacitance selector as ERCMAIO and ERCMAGRD take them.
    /// </summary>
    public static class CmaPath
    {
        public enum CMhl { HplKplHpr = 1, HprKpr = 2, HcKc = 3, Hcl_Kcl = 4, HclKplHpr = 5, HclHcl = 6 }

        public enum ACgs { GndSw = 100, Disconnect = 200, Connect = 300, HcKc = 400, HgKg = 500, HgrKgr = 600, HplKpl = 909 }

        public enum Bias { HplLpr = 1, HplMpr = 2, Bias1 = 3, HprKpr = 4, HprLpr = 5, Hcl_Kcl = 6, HcKc = 7, HclLpr = 8, Lpr = 9, HclMpr = 10, Mpr = 11, HclHcl = 12 }

        public enum Guard { Guard1 = 1, Guard2 = 2 }

        /// <summary>
        /// The three switches that make a path.
        /// </summary>
        public class Route
        {
            private CMhl cmhl;
            private ACgs acgs;
            private Bias bias;

            public Route(CMhl cmhl, ACgs acgs, Bias bias)
            {
                this.cmhl = cmhl;
                this.acgs = acgs;
                this.bias = bias;
            }

            public CMhl Cmhl => cmhl;
            public ACgs Acgs => acgs;
            public Bias Bias => bias;
        }
    }
}
