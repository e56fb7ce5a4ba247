/*
 * Stores two strings passed to the constructor and returns them unchanged; nothing in the class
 * changes them afterwards.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The mainframe's model and firmware revision.
    /// </summary>
    public class MainFrame
    {
        private string model;
        private string romRevision;

        /// <summary>
        /// Neither value is checked, so null or empty strings are kept as given.
        /// </summary>
        public MainFrame(string model, string romRevision)
        {
            this.model = model;
            this.romRevision = romRevision;
        }

        public string Model => model;
        public string RomRevision => romRevision;
    }
}
