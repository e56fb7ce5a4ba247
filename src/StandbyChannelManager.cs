/*
 * Keeps one process-wide standby control created on demand. Terminate and Sync save its
 * definition, and Terminate and Reset discard the control after a standby-off.
 */
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public class StandbyChannelManager
	{
		private static StandbyChannelControl control;

		static StandbyChannelManager()
		{
			control = null;
		}
		/// <summary>
		/// Creates the control on first access and returns that same instance until it is
		/// discarded.
		/// </summary>
		public static StandbyChannelControl Control
		{
			get
			{
				if (control != null)
				{
					return control;
				}

				return control = CreateControl();
			}
		}
		public static void Terminate()
		{
			if (control != null)
			{
				// The standby-off and discard in finally run even if saving throws.
				try
				{
					control.Definition.Save();
				}
				finally
				{
					StandbyOffAndReset();
				}
			}
		}
		public static void Sync()
		{
			if (control == null)
			{
				control = CreateControl();
			}
			else
			{
				control.Definition.Save();
			}
		}
		public static void Reset()
		{
			StandbyOffAndReset();
		}
		/// <summary>
		/// Prefers the stored default definition; when that module is not found, the control builds
		/// its own from the configuration.
		/// </summary>
		private static StandbyChannelControl CreateControl()
		{
			try
			{
				StandbyChannelDefinition definition
					= (StandbyChannelDefinition)Library.FunctionModule
					.CreateDefaultModuleInstance(typeof(StandbyChannelDefinition));
				return new StandbyChannelControl(
					Setup.GlobalContext, definition);
			}
			catch (Library.ServiceInterface.ModuleNotFoundException)
			{
				return new StandbyChannelControl(Setup.GlobalContext);
			}
		}
		private static void StandbyOffAndReset()
		{
			if (control != null)
			{
				// A standby-off is sent only from FullyOn, after which the reference is cleared.
				if (control.State == StandbyStates.FullyOn)
				{
					control.StandbyOff();
				}
				control = null;
			}
		}
	}
}
