/*
 * Immutable description of one measurement run: a channel, a calibration reference, a sorted
 * frequency list and an integration count. It also carries a fixed bias, a fixed AC level and a
 * precomputed time estimate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public sealed class DataMeasurementCondition
	{
		private readonly Channel channel;
		private readonly CmaCalibrationReference reference;
		private readonly IList<double> freqs;
		private readonly int nplc;
		private readonly TimeSpan estimatedTime;

		public DataMeasurementCondition(Channel channel, CmaCalibrationReference reference, IEnumerable<double> freqs, int nplc)
		{
			this.channel = channel;
			this.reference = Verify.NotNull(reference);
			// The sorted array is a copy, so later edits to the caller's collection do not reach
			// this object; duplicate frequencies are kept.
			this.freqs = Verify.NotNull(freqs).OrderBy(f => f).ToArray();
			this.nplc = nplc;
			// Must run after freqs and nplc are assigned, since it reads both through properties;
			// e.g. NPlc 4 with 69 frequencies gives 20*4*4*69 = 22080 ms.
			this.estimatedTime = TimeSpan.FromMilliseconds(20.0d * NPlc * 4.0d * this.Frequencies.Count);
		}

		public Channel Channel
		{
			get { return channel; }
		}

		public CmaCalibrationReferenceType Type
		{
			get { return reference.Type; }
		}

		public CmaCalibrationReference Reference
		{
			get { return reference; }
		}

		public IList<double> Frequencies
		{
			get { return freqs; }
		}

		public int NPlc
		{
			get { return nplc; }
		}

		public double DcBias
		{
			get { return 0; }
		}

		public double AcLevel
		{
			get { return 0.25; }
		}

		public TimeSpan EstimatedTime
		{
			get { return estimatedTime; }
		}
	}
}
