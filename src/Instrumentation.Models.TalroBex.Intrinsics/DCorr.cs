/*
 * Each subclass fixes its standard, open, short or load, by its CorrTraits type code; the caller
 * fills in the channel, the model and the two values.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the value of a correction standard of a CMU channel in one of the models.
    /// </summary>
    public abstract class DCorr : Command
    {
        private CorrTraits.Types type;

        protected DCorr(CorrTraits.Types type) : base("DCORR")
        {
            this.type = type;
        }

        public Channel Channel { get; set; }
        public CorrTraits.Models Model { get; set; }
        public double Primary { get; set; }
        public double Secondary { get; set; }

        /// <summary>
        /// The type code comes right after the channel and the model code follows it, ahead of the
        /// two values; DCorrOpen with the parallel capacitance model sends type 1 and then model
        /// 100.
        /// </summary>
        protected override object[] GetParameters() => new object[] { Channel, type, Model, Primary, Secondary };
    }

    public class DCorrOpen : DCorr
    {
        public DCorrOpen() : base(CorrTraits.Types.Open)
        {
        }
    }

    public class DCorrShort : DCorr
    {
        public DCorrShort() : base(CorrTraits.Types.Short)
        {
        }
    }

    public class DCorrLoad : DCorr
    {
        public DCorrLoad() : base(CorrTraits.Types.Load)
        {
        }
    }
}
