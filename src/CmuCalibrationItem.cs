using System;
using System.Xml.Serialization;
using System.IO;

using IQualifiedDouble = Agilent.B1500.DataModels.IQualifiedDouble;
using ChannelUnit = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ChannelUnit;
using Cmu = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Cmu;
using MfCmu = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.MfCmu;
using ScuuMfCmu = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ScuuMfCmu;
using ISetupContext = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ISetupContext;
using IntegralAsciiCommandParameter = Agilent.B1500.Instrumentation.Models.Generic.Intrinsics.IntegralAsciiCommandParameter;
using Setup = Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.Setup;
using ICmuCalibrationItem = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface.ICmuCalibrationItem;
using ICmuCorrection = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface.ICmuCorrection;
using ICmuCorrectionOption = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface.ICmuCorrectionOption;
using ICmuPhaseCompensation = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface.ICmuPhaseCompensation;
using CmuCorrectionOption = Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface.CmuCorrectionOption;
using ClCorr = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.ClCorr;
using CmuPath = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CmuPath;
using CorrL = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.CorrL;
using XxAdjQ = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.XxAdjQ;
using XxAdjQR = Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics.XxAdjQR;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    /// <summary>
    /// Represents CMU calibration setup information.
    /// </summary>
    [XmlRoot("CmuCalibrationItem", Namespace = "Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class CmuCalibrationItem : Setup, ICmuCalibrationItem, IDisposable
    {
        Cmu target;
        CmuCorrectionData correctionData;
        CmuOpenCorrection openCorrection;
        CmuShortCorrection shortCorrection;
        CmuLoadCorrection loadCorrection;
        CmuCorrectionOption correctionOption;
        CmuPhaseCompensation phaseCompensation;
        CmuPath path;

        /// <summary>
        /// Constructs a CMU Calibration Item.
        /// </summary>
        public CmuCalibrationItem() : this(new MfCmu())
        {
        }

        /// <summary>
        /// Constructs a CMU Calibration Item.
        /// </summary>
        /// <param name="target">CMU object.</param>
        public CmuCalibrationItem(Cmu target)
        {
            Throw.ForNull(target);
            this.target = target;
            this.correctionData = new CmuCorrectionData();
            this.openCorrection = new CmuOpenCorrection(this.target, this.correctionData);
            this.shortCorrection = new CmuShortCorrection(this.target, this.correctionData);
            this.loadCorrection = new CmuLoadCorrection(this.target, this.correctionData);
            this.correctionOption = new CmuCorrectionOption();
            this.phaseCompensation = new CmuPhaseCompensation(this.target);
            // Path is initialised to CableUserExtension; Restore replaces it with the hardware
            // path when the two differ.
            this.path = CmuPath.CableUserExtension;
        }

        /// <summary>
        /// Gets the CMU object.
        /// </summary>
        [XmlElement(typeof(MfCmu))]
        [XmlElement(typeof(ScuuMfCmu))]
        public Cmu Target
        {
            get { return this.target; }
            // Null setters substitute fresh defaults so serialized data with missing elements
            // never leaves a null part.
            set { this.target = (value == null) ? new MfCmu() : value; }
        }

        /// <summary>
        /// Gets the correction data.
        /// </summary>
        public CmuCorrectionData CorrectionData
        {
            get { return this.correctionData; }
            set { this.correctionData = (value == null) ? new CmuCorrectionData() : value; }
        }

        /// <summary>
        /// Gets the open correction setup.
        /// </summary>
        [XmlIgnore]
        ICmuCorrection ICmuCalibrationItem.OpenCorrection
        {
            get { return this.openCorrection; }
        }

        /// <summary>
        /// Gets the CMU open correction.
        /// </summary>
        public CmuOpenCorrection OpenCorrection
        {
            get { return this.openCorrection; }
            // A replacement part is built without the target or correction data; FixUp rebinds it
            // to them.
            set { this.openCorrection = (value == null) ? new CmuOpenCorrection() : value; }
        }

        /// <summary>
        /// Gets the CMU short correction setup.
        /// </summary>
        [XmlIgnore]
        ICmuCorrection ICmuCalibrationItem.ShortCorrection
        {
            get { return this.shortCorrection; }
        }

        /// <summary>
        /// Gets the CMU short correction.
        /// </summary>
        public CmuShortCorrection ShortCorrection
        {
            get { return this.shortCorrection; }
            set { this.shortCorrection = (value == null) ? new CmuShortCorrection() : value; }
        }

        /// <summary>
        /// Gets the CMU load correction setup.
        /// </summary>
        [XmlIgnore]
        ICmuCorrection ICmuCalibrationItem.LoadCorrection
        {
            get { return this.loadCorrection; }
        }

        /// <summary>
        /// Gets the CMU load correction.
        /// </summary>
        public CmuLoadCorrection LoadCorrection
        {
            get { return this.loadCorrection; }
            set { this.loadCorrection = (value == null) ? new CmuLoadCorrection() : value; }
        }

        /// <summary>
        /// Gets the correction option.
        /// </summary>
        public CmuCorrectionOption CorrectionOption
        {
            get { return this.correctionOption; }
            set { this.correctionOption = (value == null) ? new CmuCorrectionOption() : value; }
        }

        /// <summary>
        /// @brief Gets the CMU phase compensation setup.
        /// </summary>
        [XmlIgnore]
        ICmuPhaseCompensation ICmuCalibrationItem.PhaseCompensation
        {
            get { return this.phaseCompensation; }
        }

        /// <summary>
        /// Gets the CMU phase compensation.
        /// </summary>
        public CmuPhaseCompensation PhaseCompensation
        {
            get { return this.phaseCompensation; }
            set { this.phaseCompensation = (value == null) ? new CmuPhaseCompensation() : value; }
        }

        public int PathCode
        {
            get { return this.path.Code; }
            // Serialized as an integer code and decoded back into a CmuPath.
            set { this.path = CmuPath.Decode(value); }
        }

        public void Dispose()
        {
            this.phaseCompensation.Dispose();
            this.loadCorrection.Dispose();
            this.shortCorrection.Dispose();
            this.openCorrection.Dispose();
        }

        /// <summary>
        /// @brief Excludes the data which are not supported by the Target.
        /// This method rewrites the data of OpenCorrection, ShortCorrection, LoadCorrection and PhaseCompensation
        /// properties.
        /// </summary>
        public void FixUp()
        {
            //Excludes the data which are not supported by the Target
            this.correctionData.FixUp(this.target.Channel);
            // CorrectionData is trimmed to the channel first, because the open, short and load
            // corrections are fixed up against it.
            this.openCorrection.FixUp(this.target, this.correctionData);
            this.shortCorrection.FixUp(this.target, this.correctionData);
            this.loadCorrection.FixUp(this.target, this.correctionData);
            // Reapplies the correction option after the fix-ups so each correction reflects the
            // current option.
            this.PresetCorrectionOption();
            this.phaseCompensation.FixUp(this.target);
        }

        /// <summary>
        /// Holds information to be set and gets current setup information.
        /// This method is called before SetUp method execution.
        /// </summary>
        /// <param name="context">Setup context object.</param>
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            this.openCorrection.Preset(context);
            this.shortCorrection.Preset(context);
            this.loadCorrection.Preset(context);
            this.phaseCompensation.Preset(context);
        }

        /// <summary>
        /// @brief Implements SetUpable.SetUp.
        /// </summary>
        public override void SetUp()
        {
            // SetUp and Restore are the same operation.
            this.Restore();
        }

        /// <summary>
        /// @brief Restores the instrument to setup.
        /// </summary>
        public void Restore()
        {
            // Errors are cleared first so that ThrowOnError reports only faults raised by this
            // restore.
            this.Context.Cuio.ClearError();

            //Gets current measurement path information
            CmuPath cachePath = this.QueryPath();

            // Stored data is reused only when the path matches the hardware; otherwise the
            // hardware path is adopted, the standards are reapplied, and phase compensation data
            // is discarded as invalid.
            if (this.path.Equals(cachePath))
            {
                //Uploads correction standards and correction parameters
                if (this.correctionData.Count > 0)
                {
                    this.UploadCorrectionData();
                    this.openCorrection.Restore();
                    this.shortCorrection.Restore();
                    this.loadCorrection.Restore();
                }
                else
                {
                    this.UploadCorrectionParameters();
                }
                //Restores phase compensation data
                this.phaseCompensation.Restore();
            }
            else
            {
                this.path = cachePath;
                this.UploadCorrectionParameters();
                //Discards phase compensation data
                this.phaseCompensation.Discard();
            }
        }

        /// <summary>
        /// @brief Gets the CmuCorrectionOption object to correct calibration item class.
        /// </summary>
        /// <returns>CmuCorrectionOption object.</returns>
        ICmuCorrectionOption ICmuCalibrationItem.GetCorrectionOption()
        {
            return this.correctionOption;
        }

        /// <summary>
        /// @brief Sets the CmuCorrectionOption object to correct calibration item class.
        /// </summary>
        /// <param name="option">
        /// CmuCorrectionOption object or any inheritor of ICmuCorrectionOption.
        /// If the option is a null reference, or the option is a inheritor of
        /// ICmuCorrectionOption but not a CmuCorrectionOption, the method
        /// sets a newly allocated CmuCorrectionOption object.
        /// </param>
        void ICmuCalibrationItem.SetCorrectionOption(ICmuCorrectionOption option)
        {
            CmuCorrectionOption cmuOption = (option as CmuCorrectionOption);
            this.correctionOption = (cmuOption == null) ? new CmuCorrectionOption() : cmuOption;
            // erase old data.
            this.correctionData.Clear();
            this.UploadCorrectionParameters();
            this.PresetCorrectionOption();
        }

        /// <summary>
        /// @brief Throws Runtime Exception(Cuio.AssertOnline()).
        /// </summary>
        public void ThrowRuntimeException()
        {
            this.Context.Cuio.AssertOnline();
        }

        CmuPath QueryPath()
        {
            XxAdjQ xxAdjQ = new XxAdjQ();
            xxAdjQ.Channel = this.target.Channel;
            // The path query needs extended command mode; exit happens in finally so the mode is
            // never left on.
            this.Context.Cuio.EnterExtendedCommandMode();
            try
            {
                this.Context.Cuio.Write(xxAdjQ);
                return XxAdjQR.Parse(this.Context.Cuio.ReadAsString()).Path;
            }
            finally
            {
                this.Context.Cuio.ExitExtendedCommandMode();
            }
        }

        void PresetCorrectionOption()
        {
            this.openCorrection.Preset(this.correctionOption);
            this.shortCorrection.Preset(this.correctionOption);
            this.loadCorrection.Preset(this.correctionOption);
        }

        void SetCorrectionFrequencies()
        {
            // A null FrequencySet means every frequency point; otherwise each listed frequency is
            // sent with one reused CorrL command.
            if (this.correctionOption.FrequencySet == null)
            {
                this.Context.Cuio.Write(new ClCorr(this.target.Channel, ClCorr.Modes.AllFrequencyPoints));
            }
            else
            {
                this.Context.Cuio.Write(new ClCorr(this.target.Channel, ClCorr.Modes.SpecificFrequencyPoint));
                IQualifiedDouble[] frequencies = this.correctionOption.FrequencySet.ToArray();
                CorrL corrL = new CorrL(this.target.Channel);
                for (int i = 0; i < frequencies.Length; i++)
                {
                    corrL.Frequency = frequencies[i].Value;
                    this.Context.Cuio.Write(corrL);
                }
            }
            // Checked once after all frequency writes, so a rejected frequency is reported only
            // here.
            this.ThrowOnError();
        }

        void UploadCorrectionParameters()
        {
            this.SetCorrectionFrequencies();
            this.openCorrection.ApplyStandard();
            this.shortCorrection.ApplyStandard();
            this.loadCorrection.ApplyStandard();
        }

        void UploadCorrectionData()
        {
            // Frequencies must be registered before the standards and the data, because each data
            // record refers to one of them by frequency.
            this.Context.Cuio.Write(new ClCorr(this.target.Channel, ClCorr.Modes.SpecificFrequencyPoint));

            // write frequency list.
            for (int index = 0; index < this.correctionData.Count; index++)
            {
                this.Context.Cuio.Write(new CorrL(this.target.Channel, this.correctionData[index].Frequency));
            }

            this.ThrowOnError();
            this.openCorrection.RestoreStandard();
            this.shortCorrection.RestoreStandard();
            this.loadCorrection.RestoreStandard();

            // Data records are written in the same index order as the frequency list above.
            for (int index = 0; index < this.correctionData.Count; index++)
            {
                this.Context.Cuio.Write(this.correctionData[index]);
            }
            this.ThrowOnError();
        }
    }
}
