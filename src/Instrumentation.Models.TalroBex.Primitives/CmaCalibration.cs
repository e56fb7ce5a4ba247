using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Library;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The path calibration table of the device capacitance selector and the correction of the
    /// MFCMU for the path the selector is set to.
    /// </summary>
    public class CmaCalibration
    {
        /// <summary>
        /// The table's file in the profile folder when no other is set.
        /// </summary>
        public const string DefaultFile = "CmaCalibration.txt";

        private ISetupContext context;
        private CmaCalibrationConfiguration configuration = new CmaCalibrationConfiguration();
        private CmaCalibrationLookupTable table;

        internal CmaCalibration(ISetupContext context)
        {
            this.context = context;
        }

        public string CalibrationFile
        {
            get { return configuration.CalibrationFile; }
            set { configuration.CalibrationFile = value ?? ""; }
        }

        /// <summary>
        /// True once SetUp loaded a table that holds paths.
        /// </summary>
        public bool Applied => table != null && table.Items.Count > 0;

        public void Restore(CmaCalibrationConfiguration configuration) => this.configuration = configuration.Clone();
        public CmaCalibrationConfiguration Preserve() => configuration.Clone();

        public string GetCalibrationFile() => CalibrationFile.Length > 0 ? CalibrationFile : Path.Combine(FunctionModule.ProfileFolder, DefaultFile);

        /// <summary>
        /// Loads the table of the calibration file.
        /// </summary>
        public void SetUp() => table = CmaCalibrationTableIO.Import(GetCalibrationFile());

        internal void TearDown() => table = null;

        /// <summary>
        /// Gives the CMU channel the open and short correction of the selector's present path
        /// from the table, at the frequency given or, with 0, at every frequency of the table.
        /// False when the table lacks the path or the instrument refuses the data.
        /// </summary>
        public bool ApplyCorrection(Channel cmu, double frequency)
        {
            IControlUnitIO cuio = context.Cuio;
            ErcmaioQR path = ErcmaioQR.Parse(cuio.QueryAsString(new ErcmaioQ()));
            int guard = int.Parse(cuio.QueryAsString(new ErcmagrdQ()).Trim(), CultureInfo.InvariantCulture);
            RouteEntry route = new RouteEntry((CmaPath.CMhl)path.Cmhl, (CmaPath.ACgs)path.Acgs, (CmaPath.Bias)path.Bias, (CmaPath.Guard)guard);
            IList<DataEntry> entries;
            if (!table.Items.TryGetValue(route, out entries)) { return false; }

            cuio.Write(new ClCorr(cmu, ClCorr.Modes.CorrectionInformationOnly));
            cuio.Write(Standard(new DCorrOpen(), cmu, CmaCalibrationReferenceType.Open, table.Reference.Open));
            cuio.Write(Standard(new DCorrShort(), cmu, CmaCalibrationReferenceType.Short, table.Reference.Short));
            foreach (DataEntry entry in entries)
            {
                if (frequency != 0 && entry.Frequency != frequency) { continue; }
                Complex open = entry[CmaCalibrationReferenceType.Open];
                Complex @short = entry[CmaCalibrationReferenceType.Short];
                Complex load = entry[CmaCalibrationReferenceType.Load];
                cuio.Write(new CorrL(cmu, entry.Frequency));
                cuio.Write(new CorrDt(cmu, entry.Frequency, open.Real, open.Imaginary, @short.Real, @short.Imaginary, load.Real, load.Imaginary));
            }
            cuio.Write(new CorrStOpen { Channel = cmu, Mode = Switch.On });
            cuio.Write(new CorrStShort { Channel = cmu, Mode = Switch.On });
            try
            {
                Setup.ThrowOnError(context, null);
                return true;
            }
            catch (SetupException)
            {
                return false;
            }
        }

        /// <summary>
        /// The standard as the calibration measured against it: the reactive part is the primary
        /// value.
        /// </summary>
        private static DCorr Standard(DCorr command, Channel cmu, CmaCalibrationReferenceType type, Complex value)
        {
            command.Channel = cmu;
            command.Model = CmaCalibrationReference.ConvertToMode(type);
            command.Primary = value.Imaginary;
            command.Secondary = value.Real;
            return command;
        }
    }
}
