using System.Collections.Generic;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// The biases of a measurement, in the order they are set up.
    /// </summary>
    public class BiasSetupSequence : List<SmuIvBiasSetup>
    {
    }
}
