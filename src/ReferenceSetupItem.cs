/*
 * One calibration standard's settings: its type, checked and enabled flags, and a complex value
 * stored as separate real and imaginary parts. Flags start false and both parts start at zero.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
	public class ReferenceSetupItem
	{
		readonly CmaCalibrationReferenceType type;
		bool isChecked;
		bool isEnabled;
		double real;
		double imaginary;

		public ReferenceSetupItem(CmaCalibrationReferenceType type)
		{
			this.type = type;
		}

		public CmaCalibrationReferenceType Type
		{
			get { return type; }
		}

		public bool IsChecked
		{
			get { return this.isChecked; }
			set { this.isChecked = value; }
		}

		public bool IsEnabled
		{
			get { return isEnabled; }
			set { this.isEnabled = value; }
		}

		public double Real
		{
			get { return real; }
			set { this.real = value; }
		}

		public double Imaginary
		{
			get { return imaginary; }
			set { this.imaginary = value; }
		}

		public Complex Data
		{
			// Each read builds a new Complex from Real and Imaginary; setting Data writes both
			// parts.
			get { return new Complex(Real, Imaginary); }
			set { Real = value.Real; Imaginary = value.Imaginary; }
		}

		public CmaCalibrationReference CreateReference()
		{
			// Captures Data as it is at this call; later edits to Real or Imaginary do not change
			// the returned reference.
			return new CmaCalibrationReference(type, Data);
		}
	}
}
