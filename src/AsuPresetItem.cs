/*
 * Serializable record pairing an ASU serial with a switching mode; the serial is always stored
 * trimmed and is never null.
 */
using Ag = Agilent.B1500.Instrumentation.Models.TalroBex;
using Spa = Agilent.B1500.Instrumentation.Models.Spa;
using Generic = Agilent.B1500.Instrumentation.Models.Generic;
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;

	[System.Xml.Serialization.XmlRoot("AsuPresetItem",
		Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class AsuPresetItem
	{
		private string asuSerial;
		private SwitchingModes switchingMode;

		public enum SwitchingModes
		{
			SmuFixed,
			AuxBased
		};

		/// <summary>
		/// The parameterless constructor, required by XML deserialization, gives an empty serial
		/// and SmuFixed.
		/// </summary>
		public AsuPresetItem()
			: this(null, SwitchingModes.SmuFixed)
		{
		}
		public AsuPresetItem(string asuSerial, SwitchingModes switchingMode)
		{
			// Null becomes an empty string, and a padded serial loses its surrounding whitespace.
			this.asuSerial = (asuSerial == null) ? string.Empty : asuSerial.Trim();
			this.switchingMode = switchingMode;
		}

		public string AsuSerial
		{
			get
			{
				return asuSerial;
			}
			set
			{
				asuSerial = (value == null) ? string.Empty : value.Trim();
			}
		}

		public SwitchingModes SwitchingMode
		{
			get
			{
				return switchingMode;
			}
			set
			{
				switchingMode = value;
			}
		}
	}
}
