namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
	using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface;
	using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
	using Agilent.B1500.Nls.Logging;
#line 1 "HpSmuIOffsetCancelItemProvider.cs.template"

	/// <summary>
	/// Provides the HPSMU zero-cancel item.
	/// This class is auto-generated from the template. Do not edit.
	/// </summary>
	/// <version>$$VERSION$$</version>
	public class HpSmuIOffsetCancelItemProvider : SmuZeroCancelItemProvider
	{
		public override bool Test(ISetupContext context, ISmuDescriptor dscr)
		{
			try
			{
				return (context.Configuration.MasklessMap[dscr]  is  IHpSmu);
			}
			catch (System.ArgumentOutOfRangeException)
			{
			}
			return false;
		}

		public override SmuZeroCancelItem Create(ISetupContext context, ISmuDescriptor dscr)
		{
			if (!Test(context, dscr))
			{
				return null;
			}
			return new HpSmuIOffsetCancelItem(context, dscr);
		}
	}
#line default
}
