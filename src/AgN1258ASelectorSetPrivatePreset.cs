/*
 * Wraps a selector set preset in a function module that can be stored and recalled, with XML root
 * name and namespace set by attribute. Preset is never null: both the constructor and the setter
 * supply a default preset with one default selector entry.
 */
using System;
using System.Runtime.InteropServices;

using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	/// <summary>
	/// AgN1258A オートセレクタの構成を記録するクラスです．
	/// </summary>
	[Guid("385A9E44-EC2A-4607-BE8F-FB9192334922"), System.Xml.Serialization.XmlRoot("AgN1258ASelectorSetPrivatePreset", Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	[FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl=false)]
	public class AgN1258ASelectorSetPrivatePreset : FunctionModule
	{
		/// <summary>
		/// 新しいインスタンスを初期化します．
		/// </summary>
		public AgN1258ASelectorSetPrivatePreset()
		{
			this.preset = new AgN1258ASelectorSetPreset();
		}
		
		/// <summary>
		/// AgN1258A オートセレクタの構成．
		/// </summary>
		public AgN1258ASelectorSetPreset Preset
		{
			get { return preset; }
			// Assigning null stores a default preset, so readers never need a null check.
			set { preset = value == null ? new AgN1258ASelectorSetPreset() : value; }
		}
		
		#region - Keeps -
		
		private AgN1258ASelectorSetPreset preset;
		
		#endregion
	}
}
