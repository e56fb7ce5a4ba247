/*
 * Open-standard variant of the correction: it uses a single Cp-G model as its only standard,
 * together with the DCorrOpen, CorrStOpen and CorrOpenQ commands and the open failure exceptions.
 * The standard command is rebuilt from the model on each read, and FixChannel runs once the
 * commands exist.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using System.Xml.Serialization;
using ObjectModels = Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[XmlRoot("CmuOpenCorrection", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class CmuOpenCorrection : CmuCorrection
	{
		private CpGModel stdCpG;

		private DCorrOpen dCorr;

		private CorrStOpen corrSt;

		private CorrOpenQ corrQ;

		public CpGModel StdCpG
		{
			get
			{
				return stdCpG;
			}
			set
			{
				// A null value is replaced by a default model, so the standard is never null.
				stdCpG = ((value != null) ? value : new CpGModel());
			}
		}

		protected override DCorr StandardCommand
		{
			get
			{
				// Copies the model's current values on each read, so later edits to stdCpG are
				// sent.
				dCorr.Model = stdCpG.ModelCode;
				dCorr.Primary = stdCpG.Primary;
				dCorr.Secondary = stdCpG.Secondary;
				return dCorr;
			}
		}

		protected override CorrSt SwitchCommand => corrSt;

		protected override CorrQ CorrectionQuery => corrQ;

		/// <summary>
		/// The parameterless constructor, used for XML deserialization, binds to a new MfCmu and
		/// empty data until FixUp rebinds it.
		/// </summary>
		public CmuOpenCorrection()
			: this(new MfCmu(), new CmuCorrectionData())
		{
		}

		public CmuOpenCorrection(Cmu target, CmuCorrectionData data)
			: base(target, data)
		{
			stdCpG = new CpGModel(0.0, 0.0);
			dCorr = new DCorrOpen();
			corrSt = new CorrStOpen();
			corrQ = new CorrOpenQ();
			FixChannel();
		}

		protected override TwoElementsModel GetStandard()
		{
			return stdCpG;
		}

		/// <summary>
		/// Only a CpGModel is accepted; any other model throws ArgumentException.
		/// </summary>
		protected override void SetStandard(ITwoElementsModel model)
		{
			if (!(model is CpGModel))
			{
				throw new System.ArgumentException();
			}
			stdCpG = (CpGModel)model;
		}

		protected override TwoElementsModel[] GetStandards()
		{
			return new TwoElementsModel[1]
			{
				stdCpG
			};
		}

		protected override CmuCalibrationFailedException CreateFailedException()
		{
			return new CmuOpenCorrectionFailedException();
		}

		protected override CmuCalibrationFailedException CreateFailedException(Nls.NlsException e)
		{
			return new CmuOpenCorrectionFailedException(e);
		}
	}
}
