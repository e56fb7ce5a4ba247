using System;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// Names the code, data and private profile types of a function module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class FunctionModuleAttribute : Attribute
    {
        private Type code;
        private Type data;
        private Type privateProfile;

        public FunctionModuleAttribute(Type code, Type data, Type privateProfile)
        {
            this.code = code;
            this.data = data;
            this.privateProfile = privateProfile;
        }

        public Type Code => code;
        public Type Data => data;
        public Type PrivateProfile => privateProfile;
        /// <summary>
        /// True when changes to the module are tracked.
        /// </summary>
        public bool ModificationControl { get; set; }
    }
}
