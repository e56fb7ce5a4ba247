/*
 * Hands out one id per live FunctionModule and finds the module again from that id. The first
 * binding made for a module creates a new Guid through Register, and the ConditionalWeakTable then
 * gives every later binding for the same module that same id. FunctionModule looks the id up in
 * the shared dictionary. It returns the module only while the weak reference still has a target,
 * and null otherwise.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Agilent.B1500.Library
{
    /// <summary>
    /// A reference to a module by its id, kept as XML; FunctionModule finds the module while it
    /// lives, else null.
    /// </summary>
    public class ModuleBinding
    {
        /// <summary>
        /// Maps a module to its id without keeping the module alive.
        /// </summary>
        private static ConditionalWeakTable<FunctionModule, ModuleId> ids = new ConditionalWeakTable<FunctionModule, ModuleId>();
        private static Dictionary<ModuleId, WeakReference<FunctionModule>> modules = new Dictionary<ModuleId, WeakReference<FunctionModule>>();

        public ModuleBinding()
        {
        }

        public ModuleBinding(FunctionModule module)
        {
            ModuleId = ids.GetValue(module, Register);
        }

        public ModuleBinding(ModuleId moduleId)
        {
            ModuleId = moduleId;
        }

        public ModuleId ModuleId { get; set; }

        public FunctionModule FunctionModule
        {
            get
            {
                lock (modules)
                {
                    // Null when there is no id, when the id was never registered in this process,
                    // or when the module has been collected.
                    return ModuleId != null && modules.TryGetValue(ModuleId, out WeakReference<FunctionModule> module) && module.TryGetTarget(out FunctionModule target) ? target : null;
                }
            }
        }

        private static ModuleId Register(FunctionModule module)
        {
            ModuleId id = new ModuleId { Value = Guid.NewGuid() };
            lock (modules) { modules[id] = new WeakReference<FunctionModule>(module); }
            return id;
        }
    }
}
