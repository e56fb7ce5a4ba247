using System;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// What the library may do with a module; TryFree lets it release a module once it is saved.
    /// </summary>
    [Flags]
    public enum ModuleProperties
    {
        None = 0,
        TryFree = 1,
    }
}
