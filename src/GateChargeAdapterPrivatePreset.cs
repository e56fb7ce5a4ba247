namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using System;
	using System.Xml.Serialization;
	using System.Runtime.InteropServices;
#line 1 "GateChargeAdapterPrivatePreset.cs.template"

	/// <summary>
	/// Private preset for the gate charge adapter controller.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	[Guid("7404B369-0DC8-49C0-8352-FB6B8B4FBA73")]
	[XmlRoot("GateChargeAdapterPrivatePreset", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	[Agilent.B1500.Library.FunctionModuleAttribute(typeof(CodeModule), typeof(DataModule), typeof(Agilent.B1500.Library.ServiceInterface.PrivateProfile), ModificationControl = false)]
	public class GateChargeAdapterPrivatePreset : Agilent.B1500.Library.FunctionModule
	{
		/// <summary>Preset value used for immediate settings.</summary>
		private GateChargeAdapterPreset preset;

		/// <summary>
		/// Constructs a preset instance.
		/// </summary>
		public GateChargeAdapterPrivatePreset()
		{
			preset = new GateChargeAdapterPreset();
		}

		/// <summary>Gets or sets a value of the preset data.</summary>
		/// <value>A null value is replaced by a new default preset.</value>
		public GateChargeAdapterPreset Preset
		{
			get
			{
				return preset;
			}
			set
			{
				preset = value == null ? new GateChargeAdapterPreset() : value;
			}
		}
	}
#line default
}
