using System;

namespace Agilent.B1500.Library.ServiceInterface
{
    /// <summary>
    /// No module of the type asked for is stored.
    /// </summary>
    public class ModuleNotFoundException : Exception
    {
        public ModuleNotFoundException(string module) : base("No stored module: " + module)
        {
        }
    }
}
