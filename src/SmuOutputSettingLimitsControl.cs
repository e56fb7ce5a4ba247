#region Using Directives


using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

#endregion

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// Provides SMU output setting limits control.
	/// </summary>
	public class SmuOutputSettingLimitsControl : Setup, ISmuOutputSettingLimitsControl
	{

		#region Public Constructors

		/// <summary>
		/// Initializes a new instance of the SmuOutputSettingLimitsControl class.
		/// </summary>
		/// <param name="context">the SetupContext.</param>
		public SmuOutputSettingLimitsControl( ISetupContext context ) : base( context )
		{
			// sync serializes property access, queries and applies on the two limit commands.
			sync = new object( );

			voltage = new Lim1( );
			current = new Lim2( );
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the voltage setting limit.
		/// </summary>
		public IQualifiedDouble VoltageSettingLimit
		{
			get 
			{
				lock ( sync )
				{
					return voltage.Limit;
				}
			}
			set
			{
				lock ( sync )
				{
					voltage.Limit = value;
				}
			}
		}

		/// <summary>
		/// Gets the supported voltage limits. 
		/// </summary>
		public IQualifiedDouble[] VoltageSettingLimits
		{
			get
			{
				lock ( sync )
				{
					// The same static array is returned to every caller and instance.
					return voltages;
				}
			}
		}

		/// <summary>
		/// Gets or sets the current setting limit.
		/// </summary>
		public IQualifiedDouble CurrentSettingLimit
		{
			get
			{
				lock ( sync )
				{
					return current.Limit;
				}
			}
			set
			{
				lock ( sync )
				{
					current.Limit = value;
				}
			}
		}

		/// <summary>
		/// Gets the supported current limits. 
		/// </summary>
		public IQualifiedDouble[] CurrentSettingLimits
		{
			get
			{
				lock ( sync )
				{
					return currents;
				}
			}
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Queries the SMU output setting limits.
		/// </summary>
		public void Query()
		{
			// The CUIO lock context is entered first, as in Apply, and QueryLimits then takes sync.
			ExecWithCuioLockContext( new ExecFunc( QueryLimits ) );
		}

		/// <summary>
		/// Applies the SMU output setting limits.
		/// </summary>
		public void Apply()
		{
			// The CUIO lock context is entered first, and SetUp then takes sync.
			ExecWithCuioLockContext( new ExecFunc( SetUp ) );
		}

		/// <summary>
		/// Applies the SMU output setting limits.
		/// </summary>
		public override void SetUp()
		{
			lock( sync )
			{
				ApplyLimits();
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Applies the limits.
		/// </summary>
		void ApplyLimits()
		{
			try
			{
				// Earlier errors are cleared so that ThrowOnError reports only errors from these
				// two writes. Voltage is always written before current.
				Context.Cuio.ClearError( );

				Context.Cuio.Write( voltage );
				Context.Cuio.Write( current );

				ThrowOnError();
			}
			catch( OfflineOperationException )
			{}
		}

		/// <summary>
		/// Queries the limits.
		/// </summary>
		void QueryLimits()
		{
			lock( sync )
			{
				// sync is held for the whole query, so the limits cannot be set between the two
				// reads. Each query ignores offline operation on its own. Offline, both limits
				// keep their previous values.
				QueryVoltageLimit( );
				QueryCurrentLimit( );
			}
		}
		#endregion

		#region Private Static Variables

		/// <summary>
		/// Nine supported voltage limits in ascending order, from 200 to 20000.
		/// </summary>
		static readonly IQualifiedDouble[] voltages = new IQualifiedDouble[] 
		{
			new QualifiedDouble( 200, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 500, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 1000, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 1100, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 2000, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 3000, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 5000, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 10000, int.MaxValue, 100, new ValidValidityQualifier() ),
			new QualifiedDouble( 20000, int.MaxValue, 100, new ValidValidityQualifier() )
		};

		/// <summary>
		/// Eleven supported current limits in ascending order, from 1 to 1500.
		/// </summary>
		static readonly IQualifiedDouble[] currents = new IQualifiedDouble[] 
		{
			new QualifiedDouble( 1, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 2, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 5, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 10, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 20, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 40, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 100, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 200, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 500, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 1000, int.MaxValue, 1, new ValidValidityQualifier() ),
			new QualifiedDouble( 1500, int.MaxValue, 1, new ValidValidityQualifier() )
		};
		#endregion

		#region Private Methods

		/// <summary>
		/// Queries voltage limit.
		/// </summary>
		void QueryVoltageLimit()
		{
			try
			{
				// Clearing the buffer first makes the read return the reply to this query, not
				// leftover data.
				Context.Cuio.ClearBuffer();
				Context.Cuio.Write( new LimQ1() );
				// Only offline operation is caught. A reply that fails to parse raises to the
				// caller.
				voltage.LimitValue = LimQR.Parse( Context.Cuio.ReadAsString() ).Limit;
			}
			catch ( OfflineOperationException )
			{}
		}

		/// <summary>
		/// Queries current limit.
		/// </summary>
		void QueryCurrentLimit()
		{
			try
			{
				Context.Cuio.ClearBuffer();
				Context.Cuio.Write( new LimQ2() );
				current.LimitValue = LimQR.Parse( Context.Cuio.ReadAsString() ).Limit;
			}
			catch ( OfflineOperationException )
			{}
		}
		#endregion

		#region Private Variables
		readonly object sync;
		readonly Lim1 voltage;
		readonly Lim2 current;
		#endregion
	}
}
