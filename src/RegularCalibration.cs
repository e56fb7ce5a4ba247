#region Using Directives

using System;

using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface;
using Agilent.B1500.Nls;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	#region Class RegularCalibration

	/// <summary>
	/// Provides regular calibration.
	/// </summary>
	public class RegularCalibration : Setup,
		Agilent.B1500.Instrumentation.Models.Spa.Functions.ServiceInterface.IRegularCalibration,
		Agilent.B1500.Instrumentation.Models.Spa.Functions.IRegularCalibration,
		IDisposable
	{
		#region Callback Delegate

		/// <summary>
		/// Represents a method, which will be called by RegularCalibration class.
		/// </summary>
		/// <param name="regularCalibration">the RegularCalibration object.</param>
		public delegate void Callback( RegularCalibration regularCalibration );
		#endregion

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the RegularCalibration class.
		/// </summary>
		/// <param name="context">the context.</param>
		public RegularCalibration( ISetupContext context ) : this( context, Fallback, CalibrationItem.CreateFullSet( context ) )
		{}

		/// <summary>
		/// Initializes a new instance of the RegularCalibration class.
		/// </summary>
		/// <param name="context">the context.</param>
		/// <param name="callback">the callback or null.</param>
		public RegularCalibration( ISetupContext context, Callback callback ) : this( context, callback, CalibrationItem.CreateFullSet( context) )
		{}
		
		/// <summary>
		/// Initializes a new instance of the RegularCalibration class.
		/// </summary>
		/// <param name="context">the context.</param>
		/// <param name="callback">the CallBack or null.</param>
		/// <param name="items">the calibration items.</param>
		public RegularCalibration( 
			ISetupContext context, 
			Callback callback, 
			Spa.Functions.ICalibrationItem[] items ) : base( context )
		{
			// A null callback is rejected, so every constructor needs a real callback. Fallback is
			// the do-nothing callback that the one-argument constructor supplies.
			Throw.ForNull( callback );
			Throw.ForNullItem( items );
			this.callback = callback;

			// The calibrator reports through OnCallback. That method hands this wrapper, not the
			// calibrator, to the user callback.
			calibrator = new RegularCalibrator( OnCallback, items );
		}
		#endregion

		#region Public Finalizers

		/// <summary>
		/// Releases unmanaged resources and performs other cleanup operations before the RegularCalibration is reclaimed by garbage collection.
		/// </summary>
		~RegularCalibration()
		{
			// The finalizer passes false, which releases nothing. Only an explicit Dispose call
			// disposes the calibrator.
			Dispose( false );
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the calibration interval.
		/// </summary>
		public TimeSpan Period
		{
			// Properties and methods delegate to the calibrator. This class keeps no calibration
			// state besides the callback.
			get { return calibrator.Period; }
			set { calibrator.Period = value; }
		}

		/// <summary>
		/// Gets or sets the regular calibration enable or disable.
		/// </summary>
		public bool Enabled
		{	
			get { return calibrator.Enabled; }
			set { calibrator.Enabled = value; }
		}

		/// <summary>
		/// Gets the regular calibration is suspending or not.
		/// </summary>
		public bool Suspending
		{
			get { return calibrator.Suspending; }
		}

		/// <summary>
		/// Gets the waitable handle is signaled when alarms.
		/// </summary>
		public System.Threading.AutoResetEvent Alarmed
		{
			// Because this is an AutoResetEvent, a successful wait resets it, so each alarm
			// releases only one waiter.
			get { return calibrator.Alarmed; }
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
			// The finalizer is suppressed because its path would do nothing further.
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Suspends regular calibration.
		/// </summary>
		/// <returns>true if suspend request is accepted else false.</returns>
		public bool Suspend()
		{
			return calibrator.Suspend();
		}

		/// <summary>
		/// Resumes regular calibration.
		/// </summary>
		/// <returns></returns>
		public bool Resume()
		{
			return calibrator.Resume();
		}
		#endregion

		#region Setup Override
		/// <summary>
		/// Apply the calibration setting to the mainframe. 
		/// </summary>
		public override void SetUp()
		{
			// Applying this setup starts a calibration right away rather than storing settings.
			Calibrate();
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Apply the calibration setting to the mainframe. 
		/// </summary>
		public void Calibrate()
		{
			calibrator.Calibrate();
		}

		/// <summary>
		/// Stops the calibration process in a controlled way as soon as the actual calibration item is completed.
		/// </summary>
		public void Abort()
		{
			calibrator.Abort();
		}
		#endregion

		#region Protected Methods

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected virtual void Dispose( bool disposing )
		{
			// Called with false from the finalizer, where the calibrator is left alone.
			if ( !disposing ) return;

			calibrator.Dispose();
		}
		#endregion

		#region Private Methods		
		/// <summary>
		/// Invokes callback.
		/// </summary>
		/// <param name="calibrator">the calibrator.</param>
		void OnCallback(RegularCalibrator calibrator)
		{
			callback( this );
		}

		/// <summary>
		/// Fallback function which do nothing.
		/// </summary>
		/// <param name="calibration"></param>
		public static void Fallback( RegularCalibration calibration ) { }
		#endregion

		#region Private Variables
		Callback callback;
		RegularCalibrator calibrator;
		#endregion
	}
	#endregion
}
