using System;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// Identifies one live module; equal when the values are equal.
    /// </summary>
    public class ModuleId
    {
        /// <summary>
        /// Settable so that the id round-trips through XML.
        /// </summary>
        public Guid Value { get; set; }

        public override bool Equals(object obj) => obj is ModuleId other && other.Value == Value;
        public override int GetHashCode() => Value.GetHashCode();
    }
}
