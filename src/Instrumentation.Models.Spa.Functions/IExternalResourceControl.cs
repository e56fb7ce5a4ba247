using System;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.Spa.Functions
{
    /// <summary>
    /// Sets up an accessory on the digital I/O port; Active once it is set up.
    /// </summary>
    public interface IExternalResourceControl : ServiceInterface.IExternalResourceControl
    {
        bool Active { get; }
        event EventHandler ActiveChanged;
        event EventHandler CommandIssuing;
        event EventHandler CommandIssued;
        /// <summary>
        /// The accessory cannot be reached any more.
        /// </summary>
        void AbortCommunication();
        /// <summary>
        /// As AbortCommunication, but only for a failure that concerns this accessory.
        /// </summary>
        void AbortCommunication(ExternalResourceCommunicationException e);
    }
}
