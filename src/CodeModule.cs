/*
 * Adds nothing to the library CodeModule it inherits under this namespace.
 */
using Agilent.B1500.Library.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    public class CodeModule : Agilent.B1500.Library.ServiceInterface.CodeModule {
    }
}
