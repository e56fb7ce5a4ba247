using System;

namespace Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface
{
    /// <summary>
    /// No unit of the configuration goes by the descriptor.
    /// </summary>
    public class InvalidResourceDescriptorException : Exception
    {
        public InvalidResourceDescriptorException(IResourceDescriptor descriptor) : base("No such unit: " + descriptor + ".")
        {
        }
    }
}
