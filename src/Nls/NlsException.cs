using System;

namespace Agilent.B1500.Nls
{
    /// <summary>
    /// An error whose message is meant for the user.
    /// </summary>
    public class NlsException : Exception
    {
        public NlsException(string message) : base(message)
        {
        }
    }
}
