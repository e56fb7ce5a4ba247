/*
 * Function module that stores one PowerFixturePreset under a fixed GUID and XML root, registered
 * with a private profile. The preset it holds is never null, because both the constructor and the
 * setter put a default PowerFixturePreset in place of null.
 */
#region Using Directives

using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.InterOpModels;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	#region Class PowerFixturePrivatePreset
	/// <summary>
	/// Provides power fixture private preset.
	/// </summary>
	[FunctionModuleAttribute( typeof(CodeModule), typeof(DataModule), typeof(global::Agilent.B1500.Library.ServiceInterface.PrivateProfile), ModificationControl = false ), XmlRoot( "PowerFixturePrivatePreset", Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions" ),
	GuidAttribute( "ACE56173-FC21-4577-9CFC-321B30C3FDEC" )]
	public class PowerFixturePrivatePreset : FunctionModule
	{
		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the PowerFixturePrivatePreset class.
		/// </summary>
		public PowerFixturePrivatePreset() 
		{
			// Seed a default preset so Preset is usable before anything is assigned, for example
			// when the module is created with new after a ModuleNotFoundException.
			preset = new PowerFixturePreset();
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the power fixture preset.
		/// </summary>
		public PowerFixturePreset Preset
		{
			get { return preset; }
			// Assigning null stores a fresh default, so callers such as the preset manager can use
			// chains like preset.Preset.Uhcu.Enabled without checking for null.
			set { preset = value == null ? new PowerFixturePreset() : value; }
		}
		#endregion

		#region Private Variables
		PowerFixturePreset preset;
		#endregion
	}
	#endregion
}
