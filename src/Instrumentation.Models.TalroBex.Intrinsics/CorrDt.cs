using System.Globalization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Sets the correction data of one frequency of the list: the primary and secondary values
    /// measured at the open, short and load. Its properties are stored as XML.
    /// </summary>
    public class CorrDt : Command
    {
        public CorrDt() : base("CORRDT")
        {
        }

        public CorrDt(Channel channel, double frequency, double openPrimary, double openSecondary, double shortPrimary, double shortSecondary, double loadPrimary, double loadSecondary) : this()
        {
            Channel = channel;
            Frequency = frequency;
            OpenPrimary = openPrimary;
            OpenSecondary = openSecondary;
            ShortPrimary = shortPrimary;
            ShortSecondary = shortSecondary;
            LoadPrimary = loadPrimary;
            LoadSecondary = loadSecondary;
        }

        public Channel Channel { get; set; }
        public double Frequency { get; set; }
        public double OpenPrimary { get; set; }
        public double OpenSecondary { get; set; }
        public double ShortPrimary { get; set; }
        public double ShortSecondary { get; set; }
        public double LoadPrimary { get; set; }
        public double LoadSecondary { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Frequency, OpenPrimary, OpenSecondary, ShortPrimary, ShortSecondary, LoadPrimary, LoadSecondary };
    }

    /// <summary>
    /// Asks for the correction data of the list's frequency at the index, counted from 1.
    /// </summary>
    public class CorrDtQ : Command
    {
        public CorrDtQ(Channel channel, int index) : base("CORRDT?")
        {
            Channel = channel;
            Index = index;
        }

        public Channel Channel { get; set; }
        public int Index { get; set; }

        protected override object[] GetParameters() => new object[] { Channel, Index };
    }

    /// <summary>
    /// The reply <c>frequency,open primary,open secondary,short primary,short secondary,load
    /// primary,load secondary</c>.
    /// </summary>
    public class CorrDtQR
    {
        private double[] values;

        private CorrDtQR(double[] values)
        {
            this.values = values;
        }

        public double Frequency => values[0];
        public double OpenPrimary => values[1];
        public double OpenSecondary => values[2];
        public double ShortPrimary => values[3];
        public double ShortSecondary => values[4];
        public double LoadPrimary => values[5];
        public double LoadSecondary => values[6];

        public static CorrDtQR Parse(string[] response)
        {
            double[] values = new double[7];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = double.Parse(response[i], NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return new CorrDtQR(values);
        }
    }
}
