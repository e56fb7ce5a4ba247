namespace Agilent.B1500.Instrumentation.Bus.ServiceInterface
{
    /// <summary>
    /// The one link to the instrument: program messages out, reply lines and bytes in.
    /// </summary>
    public interface ICommunicator
    {
        /// <summary>
        /// False while the instrument cannot be reached.
        /// </summary>
        bool Online { get; }

        void Write(string message);

        /// <summary>
        /// Throws TimeoutException when no line comes within the timeout.
        /// </summary>
        string ReadLine(int timeout);

        /// <summary>
        /// Exactly count bytes; throws TimeoutException when they do not come within the timeout.
        /// </summary>
        byte[] ReadBytes(int count, int timeout);

        /// <summary>
        /// The status byte, read without a command (serial poll).
        /// </summary>
        int ReadStatusByte();
    }
}
