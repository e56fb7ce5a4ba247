/*
 * Keeps one shared CmuCalibration in a static field and loads it on first access. Loading uses
 * CreateDefaultModuleInstance, falls back to a new instance on ModuleNotFoundException, and then
 * runs FixUp. Terminate saves and forgets the instance, Sync either loads or saves, and Reset
 * forgets it without saving.
 */
using System;

using ModuleNotFoundException = Agilent.B1500.Library.ServiceInterface.ModuleNotFoundException;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class CmuCalibrationManager
    {
        private static CmuCalibration cmuCalibration;
        static CmuCalibrationManager()
        {
            cmuCalibration = null;
        }

        public static CmuCalibration CmuCalibration
        {
            get
            {
                if (cmuCalibration != null)
                {
                    return cmuCalibration;
                }
                else
                {
                    // The instance is cached before FixUp runs, so an exception thrown by FixUp
                    // still leaves it stored.
                    return (cmuCalibration = RecallCmuCalibration()).FixUp();
                }
            }
        }

        /// <summary>
        /// The field is cleared even when Save throws, so the next access loads again.
        /// </summary>
        public static void Terminate() { if (Object.ReferenceEquals(cmuCalibration, null) == false) { try { cmuCalibration.Save(); } finally { cmuCalibration = null; }; } }
        public static void Sync() { if (Object.ReferenceEquals(cmuCalibration, null)) (cmuCalibration = RecallCmuCalibration()).FixUp(); else cmuCalibration.Save(); }
        public static void Reset() { cmuCalibration = null; }

        private static CmuCalibration RecallCmuCalibration()
        {
            try { return (CmuCalibration)Library.FunctionModule.CreateDefaultModuleInstance(typeof(CmuCalibration)); }
            catch (ModuleNotFoundException) { return new CmuCalibration(); }
        }
    }
}
