/*
 * Supplies the short-correction variant of CmuCorrection. An Ls-Rs standard's model code and two
 * values feed a reused DCorrShort command, alongside a CorrStShort switch command and a CorrShortQ
 * query. The overrides hand these commands, the standard and short-specific failure exceptions to
 * CmuCorrection.
 */
using System;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    [XmlRoot("CmuShortCorrection", Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class CmuShortCorrection : CmuCorrection {
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuShortCorrection" /> class.
        /// </summary>
        public CmuShortCorrection()
            : this(new MfCmu(), new CmuCorrectionData()) {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuShortCorrection" /> class with the
        /// target CMU and the CMU calibration data.
        /// </summary>
        /// <param name="target">The <see cref="Cmu"/> object.</param>
        /// <param name="data">The <see cref="CmuCorrectionData"/> object.</param>
        public CmuShortCorrection(Cmu target, CmuCorrectionData data)
            : base(target, data) {
            // The default standard has both values at 0.0; FixChannel is called only after the
            // command objects exist.
            stdLsRs = new LsRsModel(0.0, 0.0);
            dCorr = new DCorrShort();
            corrSt = new CorrStShort();
            corrQ = new CorrShortQ();
            FixChannel();
        }
        /// <summary>
        /// Gets/Sets the standard dut.
        /// </summary>
        public LsRsModel StdLsRs {
            get {
                return stdLsRs;
            }
            set {
                // Null is replaced by a default-constructed LsRsModel, so StandardCommand always
                // has a model to read.
                stdLsRs = value ?? new LsRsModel();
            }
        }

        protected override DCorr StandardCommand {
            get {
                // The single DCorrShort instance is refreshed from the current standard on every
                // read, so a new StdLsRs reaches the next command sent.
                dCorr.Model = stdLsRs.ModelCode;
                dCorr.Primary = stdLsRs.Primary;
                dCorr.Secondary = stdLsRs.Secondary;
                return dCorr;
            }
        }

        protected override CorrSt SwitchCommand {
            get {
                return corrSt;
            }
        }

        protected override CorrQ CorrectionQuery {
            get {
                return corrQ;
            }
        }

        protected override TwoElementsModel GetStandard() {
            return stdLsRs;
        }

        protected override void SetStandard(ITwoElementsModel model) {
            // Only an LsRsModel is accepted; any other model type, or null, throws
            // ArgumentException.
            if(model is LsRsModel) {
                stdLsRs = (LsRsModel)model;
            }
            else {
                throw new ArgumentException();
            }
        }

        protected override TwoElementsModel[] GetStandards() {
            // Short correction uses exactly one standard.
            return new TwoElementsModel[] { stdLsRs };
        }

        protected override CmuCalibrationFailedException CreateFailedException() {
            return new CmuShortCorrectionFailedException();
        }

        protected override CmuCalibrationFailedException CreateFailedException(NlsException e) {
            return new CmuShortCorrectionFailedException(e);
        }

        LsRsModel stdLsRs;
        DCorrShort dCorr;
        CorrStShort corrSt;
        CorrShortQ corrQ;
    }
}
