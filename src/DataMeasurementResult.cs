/*
 * Holds one measurement's complex data along with the condition and route it was taken with and
 * the indices flagged as failed. Items pairs each data point with its frequency by position, and
 * the counts and IsFailed read the same arrays.
 */
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public sealed class DataMeasurementResult
	{
		private readonly DataMeasurementCondition cond;
		private readonly RouteEntry route;
		/// <summary>
		/// Indices into data, copied to an array at construction so the caller's sequence is
		/// enumerated once.
		/// </summary>
		private readonly ICollection<int> fails;
		private readonly IList<Complex> data;

		public DataMeasurementResult(DataMeasurementCondition cond, RouteEntry route, IEnumerable<int> fails, IEnumerable<Complex> data)
		{
			this.cond = Verify.NotNull(cond);
			this.route = Verify.NotNull(route);
			this.fails = Verify.NotNull(fails).ToArray();
			this.data = Verify.NotNull(data).ToArray();
		}

		public DataMeasurementCondition Condition
		{
			get { return cond; }
		}

		public RouteEntry Route
		{
			get { return route; }
		}

		public ICollection<int> Fails
		{
			get { return fails; }
		}

		public IList<Complex> Data
		{
			get { return data; }
		}

		public bool IsFailed(int index)
		{
			// An index outside data reports as not failed even if fails happens to list it.
			if (index < 0 || Data.Count <= index)
			{
				return false;
			}

			return Fails.Contains(index);
		}

		public int FailCount
		{
			get { return fails.Count; }
		}

		public int PassCount
		{
			// e.g. 10 data points with fails {2, 5} gives 10 - 2 = 8.
			get { return Data.Count - FailCount; }
		}

		public IEnumerable<Item> Items
		{
			get
			{
				var freqs = cond.Frequencies;

				// Walks the condition's frequencies, so data needs at least as many entries as
				// Frequencies or data[i] throws; data beyond that count is not yielded. The body
				// runs lazily, on each enumeration.
				for (int i = 0; i < freqs.Count; i++)
				{
					yield return new Item(i, freqs[i], data[i]);
				}
			}
		}

		public sealed class Item
		{
			private readonly int index;
			private readonly double freq;
			private readonly Complex data;

			public Item(int index, double freq, Complex data)
			{
				this.index = index;
				this.freq = freq;
				this.data = data;
			}

			public int Index
			{
				get { return index; }
			}

			public double Frequency
			{
				get { return freq; }
			}

			public double Real
			{
				get { return data.Real; }
			}

			public double Imaginary
			{
				get { return data.Imaginary; }
			}

			public bool IsValid
			{
				// Only NaN marks a point invalid; infinite real or imaginary parts still count as
				// valid.
				get { return (!double.IsNaN(data.Real) && !double.IsNaN(data.Imaginary)); }
			}
		}
	}
}
