#region Using Directives

using System;

using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;

using SerializableAttribute = System.SerializableAttribute;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using System.Xml.Serialization;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// Provides power fixture preset management.
	/// </summary>
	public static class PowerFixturePresetManager
	{
		#region Static Constructors

		/// <summary>
		/// Initializes an instance of the PowerFixturePresetManager class.
		/// </summary>
		static PowerFixturePresetManager()
		{
			// Both start empty. The preset is loaded and the control is created lazily by Sync,
			// RestorePreset or the Control getter.
			preset = null;
			control = null;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the power fixture control.
		/// </summary>
		public static PowerFixtureControl Control
		{
			get
			{
				// Created on first access and cached for the life of the process. Reset and
				// Terminate do not clear this reference.
				if ( control != null ) return control;
				return control = CreateControl( );
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Releases resources held by the PowerFixturePresetManager class.
		/// </summary>
		public static void Terminate() 
		{
			// The live control state is copied into the preset before saving, so the stored preset
			// matches the fixture. The preset is then dropped, and the next use recalls it again.
			if ( preset != null )
			{
				UpdatePreset( );
				preset.Save( );
				preset = null;
			}

			if ( control != null )
				control.Terminate( );
		}

		/// <summary>
		/// Synchronizes the primitive state with the preset state.
		/// </summary>
		public static void Sync() 
		{
			// The first call only loads the stored preset and applies model reconstruction. Later
			// calls write the current control state back and save it.
			if ( preset == null )
			{
				preset = RecallAndReconstructPreset();
			}
			else
			{
				UpdatePreset();
				preset.Save();
			}
			
			if ( control != null )
				control.Sync(  );
		}

		/// <summary>
		/// Resets the preset.
		/// </summary>
		public static void Reset() 
		{
			// Discards unsaved preset changes. The next Sync or restore recalls the stored module.
			preset = null;
			
			if ( control != null )
				control.Reset(  );
		}
		#endregion

		#region RestorePreset

		/// <summary>
		/// Restores the preset
		/// </summary>
		public static void RestorePreset()
		{
			// Offline operation is ignored, so restoring does nothing without raising when no
			// instrument answers.
			try
			{
				PresetPowerFixture( );
			}
			catch ( OfflineOperationException )
			{}
		}

		
		/// <summary>
		/// Presets the power fixture.
		/// </summary>
		static void PresetPowerFixture()
		{
			if ( preset == null )
			{
				preset = RecallAndReconstructPreset(); 
			}
			
			if ( control == null )
			{
				control = CreateControl(  );
			}

			// The preset is applied before the auto-detection test. The control therefore holds
			// the saved settings even when the hardware setup below is skipped.
			control.Restore( preset.Preset );
			control.Operable = true;

			if ( !control.TestAutoDetection( ) )
			{
				return;
			}

			// Earlier instrument errors are cleared so that errors seen during SetUp come from it.
			Setup.GlobalContext.Cuio.ClearError( );

			try
			{
				// A missing fixture, an EEPROM CRC failure or a bad resource descriptor leave the
				// restored settings in place without raising.
				control.SetUp(  );
			}
			catch( PowerFixtureNotFoundException )
			{}
			catch( AgN1265AEepromCrcException )
			{}
			catch( InvalidResourceDescriptorException )
			{}
		}


		/// <summary>
		/// Updates the preset.
		/// </summary>
		static void UpdatePreset()
		{
			// Nothing is captured until both exist.
			if ( preset == null || control == null ) return;
			preset.Preset = control.Preserve( );
		}
		#endregion

		#region Define a reconstruction process
		/// <summary>
		/// Recalls and constructs the preset.
		/// </summary>
		/// <returns></returns>
		private static PowerFixturePrivatePreset RecallAndReconstructPreset()
		{
			return ReconstructPreset( RecallPreset() );
		}

		/// <summary>
		/// Recalls the power fixture preset.
		/// </summary>
		/// <returns></returns>
		private static PowerFixturePrivatePreset RecallPreset()
		{
			try
			{
				// If no stored module is found, a new default preset is used.
				return (PowerFixturePrivatePreset) FunctionModule.CreateDefaultModuleInstance( typeof(PowerFixturePrivatePreset) );
			}
			catch( ModuleNotFoundException )
			{
				return new PowerFixturePrivatePreset( );
			}
		}

		/// <summary>
		/// Creates the power fixture control.
		/// </summary>
		/// <returns></returns>
		private static PowerFixtureControl CreateControl()
		{
			return new PowerFixtureControl( Setup.GlobalContext );
		}

		/// <summary>
		/// Constructs the preset.
		/// </summary>
		/// <param name="preset">the preset.</param>
		/// <returns></returns>
		public static PowerFixturePrivatePreset ReconstructPreset( PowerFixturePrivatePreset preset )
		{
			// Any non-empty value of this variable skips reconstruction, and the recalled preset
			// is returned unchanged.
			if ( !String.IsNullOrEmpty( System.Environment.GetEnvironmentVariable( "EE_DISABLE_POWER_FIXTURE_RECONSTRUCTION" ) ) )
			{
				return preset;
			}

			// Only these two models get their defaults rebuilt. Other models keep the recalled
			// preset as is.
			switch( Setup.GlobalContext.Configuration.MainFrame.Model )
			{
				case "B1506A":
				case "B1506X":
					{
						ReconstructB1506APreset( Setup.GlobalContext.Configuration, preset );
						break;
					}
			}
			return preset;
		}

		/// <summary>
		/// Reconstructs the power fixture preset for B1506A.
		/// </summary>
		/// <param name="config">the configuration.</param>
		/// <param name="preset">the power fixture preset.</param>
		public static void ReconstructB1506APreset( UnitConfiguration config , PowerFixturePrivatePreset preset )
		{
			ReconstructB1506APresetUhcu( config, preset );
			ReconstructB1506APresetDrain( config, preset );
			ReconstructB1506APresetGate( config, preset);
			// Auto detection is forced on whatever the stored value was.
			preset.Preset.AutoDetectionEnabled = true;
		}

		/// <summary>
		/// Reconstructs the UHCU preset for B1506A.
		/// </summary>
		/// <param name="config">the configuration</param>
		/// <param name="preset">the power fixture preset</param>
		public static void ReconstructB1506APresetUhcu( UnitConfiguration config, PowerFixturePrivatePreset preset )
		{
			// The HC variant has the UHCU disabled and both SMU assignments cleared.
			if ( config.IsAgB1506A_HC( ) )
			{ 
				preset.Preset.Uhcu.Enabled = false;
				preset.Preset.Uhcu.VSmu = null;
				preset.Preset.Uhcu.ISmu = null;		
				return;
			}

			preset.Preset.Uhcu.Enabled = true;

			SmuDescriptorSet descriptors;
			descriptors = config.Map.GetSmuDescriptors<PfSmuQualifier>();

			// PF SMU index 0 is the gate driver. Hx0 uses indexes 1 and 2, the others use 2 and 3.
			// With three PF SMUs, a non-Hx0 unit gets VSmu only, and ISmu keeps its recalled
			// value.
			if ( config.IsAgB1506A_Hx0() ) // If AgB1506_Hx0
			{
				if ( descriptors.Count >= 2 )
				{
					preset.Preset.Uhcu.VSmu = descriptors[ 1 ];
				}
				if ( descriptors.Count >= 3 )
				{
					preset.Preset.Uhcu.ISmu = descriptors[ 2 ];	
				}
			}
			else
			{
				if ( descriptors.Count >= 3 )
				{
					preset.Preset.Uhcu.VSmu = descriptors[ 2 ];
				}
				if ( descriptors.Count >= 4 )
				{
					preset.Preset.Uhcu.ISmu = descriptors[ 3 ];
				}
			}
		}

		/// <summary>
		/// Reconstructs the drain preset for B1506A.
		/// </summary>
		/// <param name="config">the configuration</param>
		/// <param name="preset">the power fixture preset</param>
		public static void ReconstructB1506APresetDrain( UnitConfiguration config, PowerFixturePrivatePreset preset )
		{
			// Takes the first HV and the first MP SMU. If a kind is absent, the recalled
			// assignment stays.
			preset.Preset.Drain.Enabled = true;
			
			SmuDescriptorSet descriptors;
			descriptors = config.Map.GetSmuDescriptors<HvSmuQualifier>();
			if ( descriptors.Count > 0 )
			{
				preset.Preset.Drain.HvSmu = descriptors[ 0 ];
			}

			descriptors = config.Map.GetSmuDescriptors<MpSmuQualifier>();
			if ( descriptors.Count > 0 )
			{
				preset.Preset.Drain.HpSmu = descriptors[ 0 ];
			}
		}

		/// <summary>
		/// Reconstructs the gate preset for B1506A.
		/// </summary>
		/// <param name="config">the configuration</param>
		/// <param name="preset">the power fixture preset</param>
		public static void ReconstructB1506APresetGate( UnitConfiguration config, PowerFixturePrivatePreset preset)
		{
			preset.Preset.Gate.Enabled = true;
			
			SmuDescriptorSet descriptors;
			descriptors = config.Map.GetSmuDescriptors<PfSmuQualifier>();
			if ( descriptors.Count > 0 )
			{
				preset.Preset.Gate.Driver = descriptors[ 0 ];
			}
		}
		#endregion

		#region Private Variables
		static PowerFixturePrivatePreset preset;
		static PowerFixtureControl control;
		#endregion
	}
}
