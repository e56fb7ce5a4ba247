/*
 * Keeps one SelectorPreset and one SelectorSwitching in static fields, each created on first need,
 * and copies selector settings between them. RestoreSelectorPreset copies the preset into the
 * switching (the enable flag plus each channel's unit and mode) and then calls its SetUp. Sync and
 * Terminate copy in the other direction: they rebuild the preset from the switching and save it.
 * Reset discards the preset, so the next Sync or restore recalls it from its module again.
 */
#region Using Directives

using System;

using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	#region SelectorPresetManager
	/// <summary>
	/// Provides Selector preset management.
	/// </summary>
	public class SelectorPresetManager
	{
		#region Public Constructors

		/// <summary>
		/// Initializes an instance of the SelectorPresetManager class.
		/// </summary>
		public SelectorPresetManager()
		{
			// These fields are static, so creating any instance clears the shared preset and
			// switching, and they are recreated on their next use.
			selectorPreset = null;
			selectorSwitching = null;
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the Selector Switching.
		/// </summary>
		public static SelectorSwitching SelectorSwitching
		{
			get
			{
				// The switching is created once and cached, and later reads return the same
				// object.
				if ( selectorSwitching != null ) return selectorSwitching;
				return selectorSwitching = CreateSelectorSwitching();
			}
		}
		#endregion

        #region Public Methods

        /// <summary>
		/// Releases resources held by the SelectorPresetManager class.
		/// </summary>
		public static void Terminate() 
		{
			if ( selectorPreset != null )
			{				
				// This returns without changes when no switching exists yet, so the recalled
				// preset is saved as it is.
				UpdateSelectorPreset();
				selectorPreset.Save();
				selectorPreset = null;
			}

			if ( selectorSwitching != null )
				selectorSwitching.Terminate();
		}

		/// <summary>
		/// Synchronizes the primitive state with the preset state.
		/// </summary>
		public static void Sync() 
		{
			// The first Sync only recalls the preset. Later calls capture the switching state into
			// the preset and save it.
			if ( selectorPreset == null )
			{
				selectorPreset = RecallSelectorPreset();
			}
			else
			{
				UpdateSelectorPreset();
				selectorPreset.Save();
			}
			
			if ( selectorSwitching != null )
				selectorSwitching.Sync();
		}

		/// <summary>
		/// Resets the preset.
		/// </summary>
		public static void Reset() 
		{
			// The switching object is kept and reset in place, while the preset is recalled again
			// the next time it is needed.
			selectorPreset = null;
			
			if ( selectorSwitching != null )
				selectorSwitching.Reset();
		}
		#endregion

		#region RestoreSelectorPreset
		/// <summary>
		/// Restores the Selector preset.
		/// </summary>
		static public void RestoreSelectorPreset()
		{
			// Only OfflineOperationException is ignored here. Other exceptions from SetUp reach
			// the caller.
			try
			{
				PresetSelectors();
			}
			catch(OfflineOperationException)
			{}
		}

		/// <summary>
		/// Recalls the Selector preset.
		/// </summary>
		/// <returns></returns>
		static SelectorPreset RecallSelectorPreset()
		{
			try
			{
				// If no stored module is found, a default SelectorPreset is used and it is not
				// saved here.
				return (SelectorPreset) FunctionModule.CreateDefaultModuleInstance( typeof(SelectorPreset) );
			}
			catch( ModuleNotFoundException )
			{
				return new SelectorPreset();
			}	
		}

		/// <summary>
		/// Presets the selector.
		/// </summary>
		static void PresetSelectors()
		{
			if ( selectorPreset == null )
			{
				selectorPreset = RecallSelectorPreset(); 
			}

			if ( selectorSwitching == null )
			{
				selectorSwitching = CreateSelectorSwitching();
			}

			// Both objects must exist at this point, because UpdateSelectorSwitching reads from
			// both without checking for null.
			UpdateSelectorSwitching();

			Setup.GlobalContext.Cuio.ClearError();
			
			selectorSwitching.SetUp();
		}

		
		#endregion


		#region Private Methods
		/// <summary>
		/// Updates the Selector Switching.
		/// </summary>
		static void UpdateSelectorSwitching()
		{
			selectorSwitching.Enabled = selectorPreset.Enabled; 
			for ( int i = 0 ; i < selectorSwitching.Count ; ++i )
			{
				SelectorPresetItem item;
				// The preset is looked up by the channel of each switching item. A channel with no
				// preset entry keeps its current unit and mode.
				item = selectorPreset[selectorSwitching[i].Channel];
				if ( item == null)
				{
					continue;
				}

				// A unit string that SmuDescriptor.Parse rejects with ArgumentException becomes a
				// VoidResourceDescriptor.
				try
				{
					selectorSwitching[i].Unit = SmuDescriptor.Parse( item.Unit );
				}
				catch ( System.ArgumentException )
				{
					selectorSwitching[i].Unit = new VoidResourceDescriptor();
				}

				// The preset mode IdleAtLimit maps to AuxBased. Any mode other than the two listed
				// leaves the item's option unchanged.
				switch( item.SwitchingMode )  
				{
					case SelectorPresetItem.SwitchingModes.SmuFixed:
					{
						selectorSwitching[i].SelectorSwitching = SelectorSwitchingItem.SwitchingOption.SmuFixed;
						break;
					}
					case SelectorPresetItem.SwitchingModes.IdleAtLimit:
					{
						selectorSwitching[i].SelectorSwitching = SelectorSwitchingItem.SwitchingOption.AuxBased;
						break;
					}
				}
			}
		}

		
		/// <summary>
		/// Updates the Selector preset.
		/// </summary>
		static void UpdateSelectorPreset()
		{
			if ( selectorPreset == null || selectorSwitching == null )
				return;

			SelectorPreset preset;
			// A new preset is built from the switching, and only its Enabled and ItemsIO are
			// copied, so the same module instance is the one that gets saved.
			preset = new SelectorPreset(selectorSwitching);
			selectorPreset.Enabled = preset.Enabled;
			selectorPreset.ItemsIO = preset.ItemsIO; 	
		}

		/// <summary>
		/// Creates the Selector switching.
		/// </summary>
		/// <returns></returns>
		static SelectorSwitching CreateSelectorSwitching()
		{
			return new SelectorSwitching( new SelectorController(Setup.GlobalContext) );
		}
        #endregion

        #region Private Variables
		static SelectorSwitching selectorSwitching;
		static SelectorPreset selectorPreset;
		#endregion
    }
	#endregion
}
