namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.CmaPath
{
    // The switch settings of a path through the device capacitance selector, by the codes the
    // instrument takes (ERCMAIO cmhl,acgs,bias and ERCMAGRD guard); 0 is no setting.

    public enum CMhl { HplKplHpr = 1, HprKpr = 2, HcKc = 3, Hcl_Kcl = 4, HclKplHpr = 5, HclHcl = 6 }

    public enum ACgs { GndSw = 100, Disconnect = 200, Connect = 300, HcKc = 400, HgKg = 500, HgrKgr = 600, HplKpl = 909 }

    public enum Bias { HplLpr = 1, HplMpr = 2, Bias1 = 3, HprKpr = 4, HprLpr = 5, Hcl_Kcl = 6, HcKc = 7, HclLpr = 8, Lpr = 9, HclMpr = 10, Mpr = 11, HclHcl = 12 }

    public enum Guard { Guard1 = 1, Guard2 = 2 }
}
