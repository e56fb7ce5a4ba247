namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
  public enum Target {
    Ciss, Coss, CgdCrss, Cgs, Cds, _2T_CMU_D_S, _2T_CMU_D_G, _2T_CMU_G_S, _2T_CMU_G_DS }

  public enum Terminal { Drain, Gate, Source }
}
