namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// Tells whether a value is valid; an empty description means there is no remark.
    /// </summary>
    public class ValidityQualifier
    {
        private bool valid;
        private string description;

        public ValidityQualifier(bool valid, string description)
        {
            this.valid = valid;
            this.description = description ?? "";
        }

        public bool Valid => valid;
        public string Description => description;
    }

    public class ValidValidityQualifier : ValidityQualifier
    {
        public ValidValidityQualifier() : base(true, "")
        {
        }
    }

    public class InvalidValidityQualifier : ValidityQualifier
    {
        public InvalidValidityQualifier() : base(false, "Invalid")
        {
        }
    }
}
