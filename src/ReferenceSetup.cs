/*
 * Keeps one ReferenceSetupItem per CmaCalibrationReferenceType and turns them into
 * CmaCalibrationReference objects or one combined CmaCalibrationReferenceEntry. Open, Short and
 * Load are shortcuts into the same dictionary, so edits through them show up in Reference and
 * CreateReferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public class ReferenceSetup
	{
		readonly IDictionary<CmaCalibrationReferenceType, ReferenceSetupItem> items;
		/// <summary>
		/// Null until set; nothing in this class assigns it.
		/// </summary>
		string summary = null;

		public CmaCalibrationReferenceEntry Reference
		{
			get
			{
				// Reads the current Open, Short and Load values; the lookups cannot miss because
				// the constructor adds an item for every enum value.
				return new CmaCalibrationReferenceEntry
				(
					items[CmaCalibrationReferenceType.Open].Data,
					items[CmaCalibrationReferenceType.Short].Data,
					items[CmaCalibrationReferenceType.Load].Data
				);
			}

			set
			{
				// Overwrites only the types present in value.Items; other items keep their values,
				// and IsChecked and IsEnabled are not touched.
				foreach (var entry in value.Items)
				{
					items[entry.Type].Data = entry.Data;
				}
			}
		}

		public ReferenceSetup()
		{
			this.items = new Dictionary<CmaCalibrationReferenceType, ReferenceSetupItem>();

			foreach (CmaCalibrationReferenceType type in Enum.GetValues(typeof(CmaCalibrationReferenceType)))
			{
				items[type] = new ReferenceSetupItem(type);
			}

			// Defaults: Open and Short are checked, Load is unchecked, and all three are enabled.
			Open.IsChecked = true;
			Open.IsEnabled = true;

			Short.IsChecked = true;
			Short.IsEnabled = true;

			Load.IsChecked = false;
			Load.IsEnabled = true;
		}

		public CmaCalibrationReference CreateReference(CmaCalibrationReferenceType type)
		{
			return items[type].CreateReference();
		}

		public IEnumerable<CmaCalibrationReference> CreateReferences()
		{
			// Lazy: checked state is read when the sequence is enumerated, not when this is
			// called, and order follows the dictionary's enumeration.
			foreach (var item in items.Values.Where(v => v.IsChecked))
			{
				yield return item.CreateReference();
			}
		}

		public ReferenceSetupItem Open
		{
			get { return items[CmaCalibrationReferenceType.Open]; }
		}

		public ReferenceSetupItem Short
		{
			get { return items[CmaCalibrationReferenceType.Short]; }
		}

		public ReferenceSetupItem Load
		{
			get { return items[CmaCalibrationReferenceType.Load]; }
		}

		public IEnumerable<ReferenceSetupItem> Items
		{
			get { return items.Values; }
		}

		public string Summary
		{
			get { return summary; }
			set { summary = value; }
		}
	}
}
