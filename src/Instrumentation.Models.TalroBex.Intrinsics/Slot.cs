using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.Spa.Intrinsics.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// A slot parameter: 0 for all slots, 1 to 10 for the module slots, 11 for the mainframe.
    /// Slots with the same number are equal, whatever their class.
    /// </summary>
    public class Slot : ISlot
    {
        public static readonly Slot All = new Slot(0);
        public static readonly Slot MainFrame = new Slot(11);

        private int code;

        protected Slot(int code)
        {
            this.code = code;
        }

        public int Code => code;

        /// <summary>
        /// The slot a reply names by its number.
        /// </summary>
        public static Slot Decode(int code)
        {
            if (code == All.code) { return All; }
            if (code == MainFrame.code) { return MainFrame; }
            return new ModuleSlot(code);
        }

        public override bool Equals(object obj) => obj is Slot other && other.code == code;
        public override int GetHashCode() => code;
        public override string ToString() => code.ToString();
    }

    /// <summary>
    /// One of the module slots of the mainframe.
    /// </summary>
    public class ModuleSlot : Slot
    {
        public const int Count = 10;

        public ModuleSlot(int number) : base(number)
        {
        }

        public static IEnumerable<ModuleSlot> Enumerate()
        {
            for (int i = 1; i <= Count; i++)
            {
                yield return new ModuleSlot(i);
            }
        }
    }
}
