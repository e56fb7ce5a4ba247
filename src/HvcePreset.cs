/*
 * Holds one HVCE preset made of an auto-detection flag, an HVCU channel configuration and a route
 * configuration. The full constructor and the Hvcu and Route setters replace null with a new
 * default object, so both configuration properties never return null. The parameterless
 * constructor gives auto-detection off with default configurations.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// このクラスはプライベートプリセット、ユーザー・プリセット機能などで使用される
	/// プリセットデータを格納するためのクラスです。
	/// </summary>
	public class HvcePreset
	{
		private bool autoDetectionEnabled;
		private HvcuConfiguration hvcu;
		private HvceRouteConfiguration route;

		/// <summary>
		/// インスタンスを初期化します。
		/// </summary>
		public HvcePreset()
			: this(false, null, null)
		{ }

		/// <summary>
		/// 指定されたパラメータを使用して、
		/// インスタンスを初期化します。
		/// </summary>
		/// <param name="autoDetectionEnabled">HVCEの自動検出を有効にするか</param>
		/// <param name="hvcu">HVCUのチャネル構成</param>
		/// <param name="route">HVCEのルート構成</param>
		public HvcePreset(bool autoDetectionEnabled, HvcuConfiguration hvcu, HvceRouteConfiguration route)
		{
			this.autoDetectionEnabled = autoDetectionEnabled;
			// Null arguments are replaced here, so the parameterless constructor, which passes
			// null for both, still ends up with two default configuration objects.
			this.hvcu = (hvcu != null) ? hvcu : new HvcuConfiguration();
			this.route = (route != null) ? route : new HvceRouteConfiguration();
		}

		/// <summary>
		/// HVCEの自動検出を有効とするか、これを取得または設定します。
		/// </summary>
		public bool AutoDetectionEnabled
		{
			get { return autoDetectionEnabled; }
			set { autoDetectionEnabled = value; }
		}

		/// <summary>
		/// HVCUのチャネル構成を取得または設定します。
		/// </summary>
		public HvcuConfiguration Hvcu
		{
			get { return hvcu; }
			// Assigning null stores a new default configuration instead of null, keeping the
			// non-null rule the constructor set up.
			set { hvcu = (value != null) ? value: new HvcuConfiguration(); }
		}

		/// <summary>
		/// HVCEのルート構成を取得または設定します。
		/// </summary>
		public HvceRouteConfiguration Route
		{
			get { return route; }
			set { route = (value != null) ? value : new HvceRouteConfiguration(); }
		}
	}
}
