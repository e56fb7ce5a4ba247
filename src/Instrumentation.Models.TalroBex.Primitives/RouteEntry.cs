namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// One path through the device capacitance selector: the instrument codes of its switches.
    /// Entries with the same codes are equal; the entry without codes is the idle path.
    /// </summary>
    public class RouteEntry
    {
        private int cmhl;
        private int acgs;
        private int bias;
        private int guard;

        public RouteEntry()
        {
        }

        public RouteEntry(CmaPath.CMhl cmhl, CmaPath.ACgs acgs, CmaPath.Bias bias, CmaPath.Guard guard)
        {
            this.cmhl = (int)cmhl;
            this.acgs = (int)acgs;
            this.bias = (int)bias;
            this.guard = (int)guard;
        }

        public int CMhl => cmhl;
        public int ACgs => acgs;
        public int Bias => bias;
        public int Guard => guard;
        public bool IsIdle => cmhl == 0 && acgs == 0 && bias == 0 && guard == 0;

        public override bool Equals(object obj) => obj is RouteEntry other && other.cmhl == cmhl && other.acgs == acgs && other.bias == bias && other.guard == guard;
        public override int GetHashCode() => ((cmhl * 1000 + acgs) * 100 + bias) * 10 + guard;
        public override string ToString() => string.Join(" ", (CmaPath.CMhl)cmhl, (CmaPath.ACgs)acgs, (CmaPath.Bias)bias, (CmaPath.Guard)guard);
    }
}
