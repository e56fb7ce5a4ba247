using System;

namespace Agilent.B1500.DataModels
{
    /// <summary>
    /// A named item with a description; two descriptors are equal when their names are equal.
    /// </summary>
    public interface IDescriptor
    {
        string Name { get; }
        string Description { get; }
    }

    public class Descriptor : IDescriptor
    {
        private string name;
        private string description;

        // For XML.
        private Descriptor()
        {
        }

        public Descriptor(string name) : this(name, name)
        {
        }

        public Descriptor(string name, string description)
        {
            if (name == null) { throw new ArgumentNullException(nameof(name)); }
            this.name = name;
            this.description = description;
        }

        /// <summary>
        /// Settable so that the descriptor round-trips through XML; the description follows a
        /// name set first.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; description = description ?? value; }
        }
        public string Description => description;

        public override bool Equals(object obj)
        {
            IDescriptor other = obj as IDescriptor;
            return other != null && other.Name == name;
        }

        public override int GetHashCode() => name.GetHashCode();

        public override string ToString() => name;
    }
}
