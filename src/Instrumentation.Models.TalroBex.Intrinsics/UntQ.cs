namespace Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics
{
    /// <summary>
    /// Asks which unit sits in each module slot.
    /// </summary>
    public class UntQ : Command
    {
        public UntQ() : base("UNT?")
        {
        }
    }

    /// <summary>
    /// The reply <c>model,revision;model,revision;...</c>, one pair a module slot; an empty slot is
    /// <c>0,0</c>.
    /// </summary>
    public class UntQR
    {
        private string[] models;
        private string[] revisions;

        private UntQR(string[] models, string[] revisions)
        {
            this.models = models;
            this.revisions = revisions;
        }

        /// <summary>
        /// The model in each slot, slot 1 first; null for an empty slot.
        /// </summary>
        public string[] Models => models;
        public string[] Revisions => revisions;

        public static UntQR Parse(string response)
        {
            string[] slots = response.Trim().Split(';');
            string[] models = new string[slots.Length];
            string[] revisions = new string[slots.Length];
            for (int i = 0; i < slots.Length; i++)
            {
                string[] pair = slots[i].Split(',');
                models[i] = pair[0].Trim() == "0" ? null : pair[0].Trim();
                revisions[i] = pair.Length > 1 ? pair[1].Trim() : "";
            }
            return new UntQR(models, revisions);
        }
    }
}
