using System;
using System.Globalization;
using System.Text;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// One instrument command, rendered as its program message.
    /// </summary>
    public interface ICommand
    {
        string ProgramMessage { get; }
    }

    /// <summary>
    /// The one rendering convention of every command: the mnemonic, a space, then the parameters
    /// separated by commas. Parameters left null at the end are not sent; enumerations are sent as
    /// their numbers, other values in the invariant culture.
    /// </summary>
    public abstract class Command : ICommand
    {
        private string mnemonic;

        protected Command(string mnemonic)
        {
            this.mnemonic = mnemonic;
        }

        public string ProgramMessage => Render(mnemonic, GetParameters());

        public override string ToString() => ProgramMessage;

        /// <summary>
        /// The parameters in the order the instrument takes them.
        /// </summary>
        protected virtual object[] GetParameters() => new object[0];

        private static string Render(string mnemonic, object[] parameters)
        {
            int count = parameters.Length;
            while (count > 0 && parameters[count - 1] == null) { count--; }
            StringBuilder message = new StringBuilder(mnemonic);
            for (int i = 0; i < count; i++)
            {
                message.Append(i == 0 ? " " : ",");
                message.Append(Format(parameters[i]));
            }
            return message.ToString();
        }

        private static string Format(object parameter)
        {
            switch (parameter)
            {
                case null: return "";
                case Enum e: return Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture);
                case bool b: return b ? "1" : "0";
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return parameter.ToString();
            }
        }
    }
}
