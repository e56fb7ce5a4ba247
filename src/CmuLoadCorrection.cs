/*
 * Load-standard variant of the correction: it supplies the DCorrLoad, CorrStLoad and CorrLoadQ
 * commands and the load failure exceptions. Its standards list holds only the Ls-Rs model, so
 * index 0 is the only valid standard index. The Cp-G model is kept and serialized alongside it but
 * is not part of that list. Every command is created before FixChannel runs, so that all of them
 * use the target's channel.
 */
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using System;
using System.Xml.Serialization;
using ObjectModels = Agilent.B1500.ObjectModels;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	[XmlRoot("CmuLoadCorrection", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
	public class CmuLoadCorrection : CmuCorrection
	{
		private LsRsModel stdLsRs;

		private CpGModel stdCpG;

		private int stdIndex;

		private DCorrLoad dCorr;

		private CorrStLoad corrSt;

		private CorrLoadQ corrQ;

		public LsRsModel StdLsRs
		{
			get
			{
				return stdLsRs;
			}
			set
			{
				// A null value is replaced by a default model, so the field is never null.
				stdLsRs = ((value != null) ? value : new LsRsModel());
			}
		}

		public CpGModel StdCpG
		{
			get
			{
				return stdCpG;
			}
			set
			{
				stdCpG = ((value != null) ? value : new CpGModel());
			}
		}

		/// <summary>
		/// Accepts only an index inside GetStandards, which here means only 0, and copies that
		/// model's code into dCorr; any other value throws ArgumentOutOfRangeException.
		/// </summary>
		public int StdIndex
		{
			get
			{
				return stdIndex;
			}
			set
			{
				TwoElementsModel[] standards = GetStandards();
				if (value >= 0 && value < standards.Length)
				{
					dCorr.Model = standards[stdIndex = value].ModelCode;
					return;
				}
				throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Refreshes dCorr from the current standard on every read, so edits made to the model
		/// after construction still reach the instrument.
		/// </summary>
		protected override DCorr StandardCommand
		{
			get
			{
				TwoElementsModel twoElementsModel = GetStandards()[stdIndex];
				dCorr.Model = twoElementsModel.ModelCode;
				dCorr.Primary = twoElementsModel.Primary;
				dCorr.Secondary = twoElementsModel.Secondary;
				return dCorr;
			}
		}

		protected override CorrSt SwitchCommand => corrSt;

		protected override CorrQ CorrectionQuery => corrQ;

		/// <summary>
		/// The parameterless constructor, used for XML deserialization, binds to a new MfCmu and
		/// empty data; FixUp rebinds afterwards.
		/// </summary>
		public CmuLoadCorrection()
			: this(new MfCmu(), new CmuCorrectionData())
		{
		}

		public CmuLoadCorrection(Cmu target, CmuCorrectionData data)
			: base(target, data)
		{
			stdLsRs = new LsRsModel(0.0, 50.0);
			stdCpG = new CpGModel();
			stdIndex = 0;
			dCorr = new DCorrLoad();
			corrSt = new CorrStLoad();
			corrQ = new CorrLoadQ();
			// Runs after the command objects exist, because FixChannel sets the channel on each of
			// them.
			FixChannel();
		}

		protected override TwoElementsModel GetStandard()
		{
			return GetStandards()[stdIndex];
		}

		protected override void SetStandard(ITwoElementsModel model)
		{
			if (model is LsRsModel)
			{
				stdLsRs = (LsRsModel)model;
				stdIndex = Array.IndexOf(GetStandards(), stdLsRs);
			}
			else
			{
				if (!(model is CpGModel))
				{
					throw new ArgumentException();
				}
				stdCpG = (CpGModel)model;
				stdIndex = Array.IndexOf(GetStandards(), stdCpG);
			}
		}

		/// <summary>
		/// Builds a new single-entry array on each call, which SetStandard searches with
		/// Array.IndexOf.
		/// </summary>
		protected override TwoElementsModel[] GetStandards()
		{
			return new TwoElementsModel[1]
			{
				stdLsRs
			};
		}

		protected override CmuCalibrationFailedException CreateFailedException()
		{
			return new CmuLoadCorrectionFailedException();
		}

		protected override CmuCalibrationFailedException CreateFailedException(Nls.NlsException e)
		{
			return new CmuLoadCorrectionFailedException(e);
		}
	}
}
