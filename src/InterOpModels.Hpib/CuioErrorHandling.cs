using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;

namespace Agilent.B1500.InterOpModels.Hpib
{
    /// <summary>
    /// Scopes a setup whose errors it checks itself: on leaving, any reply the setup did not read
    /// is dropped.
    /// </summary>
    public class CuioErrorHandling : IDisposable
    {
        private IControlUnitIO cuio;

        public CuioErrorHandling(IControlUnitIO cuio)
        {
            this.cuio = cuio;
        }

        public void Dispose()
        {
            try { cuio.ClearBuffer(); }
            catch (Instrumentation.Models.Spa.Primitives.ServiceInterface.OfflineOperationException) { }
        }
    }
}
