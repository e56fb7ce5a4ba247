/*
 * Stores the auto-detection flag and a list of per-selector presets. The default is false with one
 * default selector preset. The list is copied on the way in and on the way out, so callers cannot
 * change it through an array they hold. The Selectors setter falls back to the single-default list
 * whenever validation throws.
 */
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// AgN1258A オートセレクタの構成を記録するクラスです．
	/// </summary>
	public class AgN1258ASelectorSetPreset
	{
		/// <summary>
		/// 新しいインスタンスを初期化します．
		/// </summary>
		public AgN1258ASelectorSetPreset()
			: this(false,  new AgN1258ASelectorPreset[] { new AgN1258ASelectorPreset() })
		{
		}
		
		
		/// <summary>
		/// 新しいインスタンスを初期化します．
		/// </summary>
		/// <param name="autoDetection">自動認識モードかどうかを示す値．</param>
		/// <param name="selectors">記録するスイッチユニットの構成を格納した配列．</param>
		public AgN1258ASelectorSetPreset(bool autoDetection, AgN1258ASelectorPreset[] selectors)
		{
			Throw.ForNullArgs(autoDetection);
			Throw.ForNullItem(selectors);
			
			this.autoDetection		= autoDetection;
			// The list is built from the array, so later changes to the caller's array do not
			// reach this preset.
			this.selectors			= new List<AgN1258ASelectorPreset>(selectors);
		}
		
		/// <summary>
		/// 自動認識モードなら true.
		/// </summary>
		public bool AutoDetection
		{
			get { return autoDetection; }
			set { autoDetection = value; }
		}
		
		/// <summary>
		/// 記録するスイッチユニットの構成を格納します．
		/// </summary>
		public AgN1258ASelectorPreset[] Selectors
		{
			// ToArray returns a new array each call, so changing it leaves the stored list
			// untouched.
			get { return selectors.ToArray(); }
			set 
			{
				try
				{
					Throw.ForNullItem(value);
					this.selectors = new List<AgN1258ASelectorPreset>(value);
				}
				catch
				{
					this.selectors = new List<AgN1258ASelectorPreset>(new AgN1258ASelectorPreset[] { new AgN1258ASelectorPreset() });
				}
			}
		}
		
		#region - Keeps -
		
		private bool autoDetection;
		private List<AgN1258ASelectorPreset> selectors;
		
		#endregion
	}
}
