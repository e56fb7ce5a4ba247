/*
 * Names one CMU by passing its name to the base descriptor constructor; it adds no members of its
 * own.
 */
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives.ServiceInterface
{
    /// <summary>
    /// Names one CMU.
    /// </summary>
    public class CmuDescriptor : ResourceDescriptor
    {
        public CmuDescriptor(string name) : base(name)
        {
        }
    }
}
