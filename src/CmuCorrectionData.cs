/*
 * Holds one channel's correction entries along with the time they were measured, exposed through
 * TimeIO and DataIO so that XmlSerializer can round-trip them. Set replaces every entry from the
 * instrument's responses and stamps the current time. CmuCorrection compares this stamp with its
 * own to decide Applicable. A new or cleared instance has DateTime.MinValue and no entries.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Nls;
using System;
using System.Collections;
using System.Globalization;
using System.Xml.Serialization;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[XmlRoot("CmuCorrectionData", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class CmuCorrectionData
	{
		private DateTime time;

		private ArrayList data;

		[XmlIgnore]
		public DateTime Time => time;

		public string TimeIO
		{
			get
			{
				return time.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				time = DateTime.Parse(value, CultureInfo.InvariantCulture);
			}
		}

		public CorrDt[] DataIO
		{
			get
			{
				// Returns a copy, so edits to the array do not reach the stored list.
				return (CorrDt[])data.ToArray(typeof(CorrDt));
			}
			set
			{
				// Rejects null entries, since the indexer and FixUp cast and use each item.
				Throw.ForNullItem(value);
				data = new ArrayList(value);
			}
		}

		[XmlIgnore]
		public int Count => data.Count;

		[XmlIgnore]
		public CorrDt this[int index]
		{
			get
			{
				return (CorrDt)data[index];
			}
		}

		public CmuCorrectionData()
		{
			time = DateTime.MinValue;
			data = new ArrayList();
		}

		public void Clear()
		{
			time = DateTime.MinValue;
			data.Clear();
		}

		/// <summary>
		/// Moves every stored entry to another channel, for example after the correction is bound
		/// to a different CMU.
		/// </summary>
		public void FixUp(Channel channel)
		{
			Throw.ForNull(channel);
			foreach (CorrDt datum in data)
			{
				datum.Channel = channel;
			}
		}

		public DateTime Set(Channel channel, CorrDtQR[] responses)
		{
			Throw.ForNull(channel);
			Throw.ForNullItem(responses);
			data.Clear();
			for (int i = 0; i < responses.Length; i++)
			{
				data.Add(new CorrDt(channel, responses[i].Frequency, responses[i].OpenPrimary, responses[i].OpenSecondary, responses[i].ShortPrimary, responses[i].ShortSecondary, responses[i].LoadPrimary, responses[i].LoadSecondary));
			}
			// Stores and returns the same stamp, which lets the caller record it as its own time.
			return time = DateTime.Now;
		}
	}
}
