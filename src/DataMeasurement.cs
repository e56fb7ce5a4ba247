/*
 * Drives one CMU correction measurement for a single channel, reference and route by writing
 * instrument commands through the context's Cuio. Route configures the signal path, then Measure
 * or MeasureWithAdaptivePhaseCompen runs Setup, clears the stored correction points, loads the
 * reference values, registers frequencies, starts the correction and reads one complex value per
 * frequency. Abort sets a flag that is checked only before a correction starts, so a correction
 * already in progress is not stopped by it. The route last applied is kept and returned inside
 * each DataMeasurementResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    internal class DataMeasurement
    {
        private ISetupContext context;
        private readonly DataMeasurementCondition cond;
        /// <summary>
        /// Starts as an empty RouteEntry and is replaced only after Route has written both
        /// configuration commands.
        /// </summary>
        private RouteEntry route = new RouteEntry();
        /// <summary>
        /// Set by Abort, possibly from another thread, and read by MeasureCorrectionData; it is
        /// never reset, so a driver that has been aborted reports every later measurement as
        /// failed.
        /// </summary>
        private bool isAborting;

        public DataMeasurement(
            ISetupContext context,
            DataMeasurementCondition cond)
        {
            this.context = Verify.NotNull(context);
            this.cond = Verify.NotNull(cond);
            this.isAborting = false;
        }

        public ISetupContext Context
        {
            get { return context; }
        }

        public void Abort()
        {
            isAborting = true;
        }

        public void ClearRoute()
        {
            Context.Cuio.Write(new Ercmaio());
            ThrowExceptionIfError();
            // Resets the remembered route so that results taken after this carry an empty
            // RouteEntry.
            route = new RouteEntry();
        }

        public void Route(RouteEntry route)
        {
            Context.Cuio.Write(new In(cond.Channel));
            // The same parameterless Ercmaio that ClearRoute sends is written before the
            // configured one below.
            Context.Cuio.Write(new Ercmaio());
            ThrowExceptionIfError();
            var type = (int)cond.Type;
            // Reuses the calibration type's numeric value as the correction option when the enum
            // defines it, otherwise passes 0; for example, a type whose value is not in CorrOption
            // sends option 0.
            var option = Enum.IsDefined(typeof(Ercmaio.CorrOption), type) ? (Ercmaio.CorrOption)type : 0;

            Context.Cuio.Write(new Ercmagrd(route.ToGuardOption()));
            Context.Cuio.Write(new Ercmaio(
                route.ToCmhlOption(),
                route.ToAcgsOption(), 
                route.ToBiasOption(),
                option));
            ThrowExceptionIfError();
            this.route = route;
            ThrowExceptionIfError();
        }

        private void ThrowExceptionIfError()
        {
            //  We do not need exception errors.
        }

        /// <summary>
        /// The phaseCompen argument is the phase compensation mode the ADJ command sets.
        /// </summary>
        public void Setup(int phaseCompen = 0)
        {
            // The ADJ mode is an unchecked cast, so any integer the caller passes is sent as is;
            // Measure passes the default 0 and the adaptive path passes Adj.Modes.Adaptive.
            var adj = new Adj { Channel = cond.Channel, Mode = (Adj.Modes)phaseCompen };
            var actplc = new ActPlc { Coeff = cond.NPlc };
            var dcv = new Dcv
            {
                Channel = cond.Channel,
                Source = cond.DcBias
            };
            var acv = new Acv
            {
                Channel = cond.Channel,
                ACLevel = cond.AcLevel,
            };

            Context.Cuio.Write(adj);
            Context.Cuio.Write(actplc);
            Context.Cuio.Write(dcv);
            Context.Cuio.Write(acv);
            ThrowExceptionIfError();
        }

        private void ClearCorrectionPointsAndData()
        {
            // Only correction information is cleared, so the frequency list is rebuilt by
            // AppendCorrectionPoint after each call.
            Context.Cuio.Write(
                new ClCorr(cond.Channel,
                    ClCorr.Modes.CorrectionInformationOnly));
        }

        private void AppendCorrectionPoint(double freq)
        {
            Context.Cuio.Write(
                new CorrL(cond.Channel, freq));
        }

        private void ApplyReferenceData()
        {
            var refe = cond.Reference;
            // The mode comes from the reference's own type, while MeasureCorrectionData switches
            // on cond.Type; both are expected to name the same standard.
            var modeVal = (int)CmaCalibrationReference.ConvertToMode(refe.Type);

            DCorr vCorrCommand;
            switch (refe.Type)
            {
                case CmaCalibrationReferenceType.FixedOpen:
                    vCorrCommand = new DCorrOpen();
                    break;
                case CmaCalibrationReferenceType.FixedShort:
                    vCorrCommand = new DCorrShort();
                    break;
                case CmaCalibrationReferenceType.Load:
                    vCorrCommand = new DCorrLoad();
                    break;
                default:
                    throw new ApplicationException(
                        string.Format("Unknown ReferenceType {0}", refe.Type));
            }

            vCorrCommand.Channel = cond.Channel;
            // Falls back to DataOnlySeriesRS when the converted mode has no CorrTraits.Models
            // value.
            vCorrCommand.Model = Enum.IsDefined(typeof(CorrTraits.Models), modeVal)
                ?  (CorrTraits.Models)modeVal : CorrTraits.Models.DataOnlySeriesRS;
            vCorrCommand.Primary = refe.Data.Imaginary;
            vCorrCommand.Secondary = refe.Data.Real;
            Context.Cuio.Write(vCorrCommand);
        }

        private bool MeasureCorrectionData()
        {
            // An aborted run returns false before any command is sent, which makes callers mark
            // every frequency as failed.
            if(isAborting) { return false; }
            CorrQ corrCommand;
            switch (cond.Type)
            {
                case CmaCalibrationReferenceType.FixedOpen:
                    corrCommand = new CorrOpenQ();
                    break;
                case CmaCalibrationReferenceType.FixedShort:
                    corrCommand = new CorrShortQ();
                    break;
                case CmaCalibrationReferenceType.Load:
                    corrCommand = new CorrLoadQ();
                    break;
                default:
                    throw new ApplicationException(
                        string.Format("Unknown ReferenceType {0}", cond.Type));
            }

            corrCommand.Channel = cond.Channel;
            Context.Cuio.Write(corrCommand);

            // The cast binds before the multiplication, so seconds are truncated and then scaled,
            // with at least 300 s: an estimate of 12.7 s gives 300000 ms and 450.6 s gives 450000
            // ms.
            var timeout = (int) Math.Max(300.0, cond.EstimatedTime.TotalSeconds) * 1000;
            var corrQR = CorrQR.Parse(Context.Cuio.ReadAsString(timeout));
            
            // Any response code other than NoError counts as failure for the whole frequency list.
            return (corrQR.Code == CorrQR.Codes.NoError);
        }
        
        private Complex ReadCorrectionData(int index = 0)
        {           
            // The instrument's data index is one-based, so the zero-based frequency index i is
            // sent as i + 1.
            Context.Cuio.Write(new CorrDtQ(cond.Channel, index + 1));
            var response = CorrDtQR.Parse(
                Context.Cuio.ReadCsvAsStringArray(60000));
            switch (cond.Type)
            {
                case CmaCalibrationReferenceType.FixedOpen:
                    return new Complex(response.OpenPrimary, response.OpenSecondary);

                case CmaCalibrationReferenceType.FixedShort: 
                    return new Complex(response.ShortPrimary, response.ShortSecondary);

                case CmaCalibrationReferenceType.Load:
                    return new Complex(response.LoadPrimary, response.LoadSecondary);

                default:
                    // Types outside the three standards yield a default Complex instead of
                    // throwing.
                    return new Complex();
            }
        }

        public DataMeasurementResult Measure()
        {            
            var failedFrequencyIndexes = new List<int>();
            var resultData = new List<Complex>();

            // Order matters: the points must be cleared before the reference and frequencies are
            // registered, and all frequencies must be registered before the single correction run.
            Setup();
            ClearCorrectionPointsAndData();
            ApplyReferenceData();

            foreach(var freq in cond.Frequencies)
            {
                AppendCorrectionPoint(freq);
            }
            
            var count = cond.Frequencies.Count;

            if(MeasureCorrectionData())
            {
                for(var i = 0; i < count; i++)
                {
                    resultData.Add(ReadCorrectionData(i));
                }
            }
            else
            {
                // On failure, NaN placeholders keep resultData aligned with cond.Frequencies, so
                // result index i still matches frequency i.
                for(var i = 0; i < count; i++)
                {
                    //  if its failed entries, reports the failed frequencies.
                    resultData.Add(new Complex(double.NaN, double.NaN));
                    failedFrequencyIndexes.Add(i);
                }
            }

            ThrowExceptionIfError();
            return new DataMeasurementResult(
                cond, route, failedFrequencyIndexes, resultData);
        }

        public DataMeasurementResult MeasureWithAdaptivePhaseCompen()
        {
            // Each frequency is corrected in a separate run with only one point registered, so
            // only data index 1 is read; a failure marks only that frequency, for example index 2
            // of 5.
            Setup((int)Adj.Modes.Adaptive);	//  ADJ TWO
            var failedFrequencyIndexes = new List<int>();
            var resultData = new List<Complex>();
            var index = 0;
            var count = cond.Frequencies.Count;

            foreach(var freq in cond.Frequencies)
            {
                ClearCorrectionPointsAndData();
                ApplyReferenceData();
                AppendCorrectionPoint(freq);

                if(MeasureCorrectionData())
                {
                    //  Only the first data is valid
                    //  The next data is garbage due to the hardware error.
                    resultData.Add(ReadCorrectionData());
                }
                else
                {
                    //  if its failed entries, reports the failed frequencies.
                    resultData.Add(new Complex(double.NaN, double.NaN));
                    failedFrequencyIndexes.Add(index);
                }

                ThrowExceptionIfError();
                ++index;
            }

            return new DataMeasurementResult(
                cond, route, failedFrequencyIndexes, resultData);
        }
    }
}
