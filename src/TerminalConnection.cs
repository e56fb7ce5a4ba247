/*
 * Maps a route's numeric id to a capacitance measurement target, the target to its display name
 * and to one FET terminal, and that terminal to the pair formed by the other two. The conversions
 * chain as id → Target → Terminal → TerminalPair, and each RouteEntry overload starts the chain
 * from route.GetId(). Every switch throws ArgumentException, with the input as its message, on a
 * value it does not list. The static class keeps no state, so calls need no order. TerminalPair
 * compares two terminals by position, so it can be used in equality checks and as a hash key.
 */
using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public static class TerminalConnection
    {
        /// <summary>
        /// Groups ids into targets: 1–4 Ciss, 5–8 Coss, 9–12 Cgd/Crss, 13–16 Cgs, 17–20 Cds, 21–26
        /// and 27–32 the two-terminal D-S and D-G targets, 35–42 G-S, and the odd ids 43, 45 and 47
        /// G-D,S. Any other id throws ArgumentException, including 0, 33, 34, 44, 46 and anything
        /// above 47.
        /// </summary>
        public static Target ConvertToTarget(int id)
        {
            switch (id)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    return Target.Ciss;
                case 5:
                case 6:
                case 7:
                case 8:
                    return Target.Coss;
                case 9:
                case 10:
                case 11:
                case 12:
                    return Target.CgdCrss;

                case 13:
                case 14:
                case 15:
                case 16:
                    return Target.Cgs;
                case 17:
                case 18:
                case 19:
                case 20:
                    return Target.Cds;

                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                    return Target._2T_CMU_D_S;
                case 27:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                    return Target._2T_CMU_D_G;

                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                case 41:
                case 42:
                    return Target._2T_CMU_G_S;
                case 43:
                case 45:
                case 47:
                    return Target._2T_CMU_G_DS;

                default:
                    throw new ArgumentException(id.ToString());
            }
        }

        /// <summary>
        /// Gives the display text for each target; the three-terminal targets use their symbol, for
        /// example Cgd/Crss. Two-terminal ones read like "2T CMU G-D,S".
        /// </summary>
        public static string ConvertToName(Target target)
        {
            switch (target)
            {
                case Target.Ciss:
                    return "Ciss";
                case Target.Coss:
                    return "Coss";
                case Target.CgdCrss:
                    return "Cgd/Crss";

                case Target.Cgs:
                    return "Cgs";
                case Target.Cds:
                    return "Cds";

                case Target._2T_CMU_D_S:
                    return "2T CMU D-S";
                case Target._2T_CMU_D_G:
                    return "2T CMU D-G";

                case Target._2T_CMU_G_S:
                    return "2T CMU G-S";
                case Target._2T_CMU_G_DS:
                    return "2T CMU G-D,S";

                default:
                    throw new ArgumentException(target.ToString());
            }
        }

        public static string ConvertToTargetName(RouteEntry route)
        {
            var id = route.GetId();
            return ConvertToTargetName(id);
        }

        /// <summary>
        /// Composes ConvertToTarget and ConvertToName, so id 10 becomes CgdCrss and then
        /// "Cgd/Crss". An unlisted id throws from the first step.
        /// </summary>
        public static string ConvertToTargetName(int id)
        {
            var target = ConvertToTarget(id);
            return ConvertToName(target);
        }

        /// <summary>
        /// The idle check comes first, so an idle route is never matched, not even with another
        /// idle route. Otherwise two routes match when their targets map to the same terminal. Ciss
        /// (id 1) and Cgs (id 13) both give Drain, so they count as the same terminal although the
        /// targets differ.
        /// </summary>
        public static bool AreSameTerminal(RouteEntry lhs, RouteEntry rhs)
        {
            if (lhs.IsIdle || rhs.IsIdle)
            {
                return false;    
            }

            return ConvertToOpenTerminal(lhs) == ConvertToOpenTerminal(rhs);
        }

        public static Terminal ConvertToOpenTerminal(RouteEntry route)
        {
            var id = route.GetId();
            var target = ConvertToTarget(id);

            return ConvertToOpenTerminal(target);
        }

        /// <summary>
        /// Picks one terminal per target, and several targets share a terminal: Ciss, Cgs, both G-S
        /// and G-D,S give Drain; Coss, Cds and D-S give Gate; Cgd/Crss and D-G give Source.
        /// </summary>
        public static Terminal ConvertToOpenTerminal(Target target)
        {
            switch (target)
            {
                case Target.Ciss:
                    return Terminal.Drain;
                case Target.Coss:
                    return Terminal.Gate;
                case Target.CgdCrss:
                    return Terminal.Source;

                case Target.Cgs:
                    return Terminal.Drain;
                case Target.Cds:
                    return Terminal.Gate;

                case Target._2T_CMU_D_S:
                    return Terminal.Gate;
                case Target._2T_CMU_D_G:
                    return Terminal.Source;

                case Target._2T_CMU_G_S:
                    return Terminal.Drain;
                case Target._2T_CMU_G_DS:
                    return Terminal.Drain;

                default:
                    throw new ArgumentException(target.ToString());
            }
        }

        /// <summary>
        /// Returns the two terminals other than the one passed in, with Drain before Gate before
        /// Source as High then Low. For example, Gate gives High Drain and Low Source.
        /// </summary>
        public static TerminalPair ConvertToTerminalPair(Terminal open)
        {
            switch (open)
            {
                case Terminal.Drain:
                    return new TerminalPair(Terminal.Gate, Terminal.Source);
                case Terminal.Gate:
                    return new TerminalPair(Terminal.Drain, Terminal.Source);
                case Terminal.Source:
                    return new TerminalPair(Terminal.Drain, Terminal.Gate);

                default:
                    throw new ArgumentException(open.ToString());
            }
        }

        /// <summary>
        /// Runs the full chain from a route. Id 5 becomes Coss, then Gate, then the pair (Drain,
        /// Source).
        /// </summary>
        public static TerminalPair ConvertToTerminalPair(RouteEntry route)
        {
            var id = route.GetId();
            var target = ConvertToTarget(id);    
            var open = ConvertToOpenTerminal(target);

            return ConvertToTerminalPair(open);  
        }
    }

    /// <summary>
    /// Immutable pair of terminals whose order matters: High and Low are set once in the
    /// constructor.
    /// </summary>
    public class TerminalPair : IEquatable<TerminalPair>
    {
        private readonly Terminal high;
        private readonly Terminal low;

        public TerminalPair(Terminal high, Terminal low)
        {
            this.high = high;
            this.low = low;
        }

        public Terminal High
        {
            get
            {
                return high;
            }
        }

        public Terminal Low
        {
            get
            {
                return low;
            }
        }

        /// <summary>
        /// Compares High with High and Low with Low, so (Gate, Source) is not equal to (Source,
        /// Gate).
        /// </summary>
        public bool Equals(TerminalPair other)
        {
            return High == other.High && Low == other.Low;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;    
            }

            if (!(obj is TerminalPair))
            {
                return false;
            }

            return Equals((TerminalPair)obj);
        }

        /// <summary>
        /// XOR is symmetric, so a pair and its reversed pair get the same hash code even though
        /// Equals tells them apart. Equal pairs always get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return High.GetHashCode() ^ Low.GetHashCode();
        }
    }
}
