/*
 * Asks the mainframe for its identity with *IDN? and keeps only the model and the revision from
 * the comma-separated reply.
 */
namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Asks the mainframe for its identity.
    /// </summary>
    public class IdnQ : Command
    {
        public IdnQ() : base("*IDN?")
        {
        }
    }

    /// <summary>
    /// The reply <c>maker,model,serial,revision</c>.
    /// </summary>
    public class IdnQR
    {
        private string model;
        private string revision;

        private IdnQR(string model, string revision)
        {
            this.model = model;
            this.revision = revision;
        }

        public string Model => model;
        public string Revision => revision;

        public static IdnQR Parse(string response)
        {
            string[] parts = response.Trim().Split(',');
            // Takes fields 1 and 3 of the split reply, so the maker and serial are dropped, and a
            // reply with fewer than four fields throws.
            return new IdnQR(parts[1].Trim(), parts[3].Trim());
        }
    }
}
