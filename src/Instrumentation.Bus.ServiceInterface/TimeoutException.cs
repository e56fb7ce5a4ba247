using System;

namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    /// <summary>
    /// No reply came from the instrument within the time given.
    /// </summary>
    public class TimeoutException : Exception
    {
        public TimeoutException(string message) : base(message)
        {
        }
    }
}
