namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Stands the instrument by for a new measurement: the outputs keep their values from one
    /// point to the next, and the time stamps count from here.
    /// </summary>
    public class Wncc : Command
    {
        public Wncc() : base("WNCC")
        {
        }
    }
}
