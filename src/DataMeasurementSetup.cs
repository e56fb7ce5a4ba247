/*
 * Editable defaults for a measurement, a frequency list seeded from a built-in table and an NPlc
 * of 4, turned into immutable DataMeasurementCondition objects by CreateCondition.
 */
using System.Collections.ObjectModel;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public sealed class DataMeasurementSetup
	{
		private readonly Collection<double> freqs;

		private int nplc = 4;

		/// <summary>
		/// Copied into freqs by the constructor; edits made through Frequencies change the
		/// collection, never this table.
		/// </summary>
		static readonly int[] defaultFreqs = new int[]
		{
			1000, 1080, 1170, 1260, 1360, 1470, 1580, 1710, 1850, 2000,
			2200, 2510, 2710, 2930, 3160, 3410, 3690, 4000, 4400, 5000,
			5410, 5840, 6310, 6810, 7360, 7940, 8000, 8400, 9330, 10000,
			10500, 11000, 11500, 12000, 12600, 13500, 14200, 15000, 16000, 18000,
			20000, 25000, 30000, 32000, 40000, 50000, 60000, 80000, 100000, 120000,
			150000, 200000, 250000, 290000, 340000, 378000, 408000, 440000, 475000, 500000,
			530000, 583000, 629000, 680000, 734000, 792000, 856000, 924000, 1000000
		};

		public Collection<double> Frequencies
		{
			get { return freqs; }
		}

		public int NPlc
		{
			get { return nplc; }
			set { nplc = value; }
		}

		public DataMeasurementSetup()
		{
			freqs = new Collection<double>();

			foreach (var freq in defaultFreqs)
			{
				freqs.Add(freq);
			}
		}

		public DataMeasurementCondition CreateCondition(Channel channel, CmaCalibrationReference reference)
		{
			// Passes the live collection; the condition sorts and copies it, so editing
			// Frequencies afterwards leaves conditions already created unchanged.
			return new DataMeasurementCondition(channel, reference, freqs, NPlc);
		}

		public DataMeasurementCondition CreateCondition(Channel channel, CmaCalibrationReference reference, double freq)
		{
			// Measures at the single given frequency, ignoring Frequencies but using the current
			// NPlc.
			return new DataMeasurementCondition(channel, reference, new double[] { freq }, NPlc);
		}
	}
}
