using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Commands to and replies from the control unit of the mainframe.
    /// </summary>
    public interface IControlUnitIO
    {
        /// <summary>
        /// Raised when the instrument reports an error.
        /// </summary>
        event EventHandler ErrorOccurred;
        /// <summary>
        /// Raised when the instrument reports that the interlock opened.
        /// </summary>
        event EventHandler InterlockOpened;

        /// <summary>
        /// The mains frequency in Hz.
        /// </summary>
        double LineFrequency { get; }
        /// <summary>
        /// True when the firmware can pair high-current SMUs.
        /// </summary>
        bool DualHcSmuSupported { get; }
        /// <summary>
        /// The output voltage above which an open interlock stops the outputs, in V.
        /// </summary>
        double InterlockVth { get; }
        /// <summary>
        /// True when the bus waits for the instrument's service request at the end of a sampling,
        /// so a sampling's data always come in bulk.
        /// </summary>
        bool WaitSrqOnSampling { get; }

        /// <summary>
        /// Keeps other threads from the instrument until the token is disposed, on any thread.
        /// The same thread may take it again.
        /// </summary>
        IDisposable LockContext();
        IDisposable LockContext(TimeSpan timeout);

        /// <summary>
        /// Sends the command, or keeps it until FlushQueue while a queue is open.
        /// </summary>
        void Write(ICommand command);
        /// <summary>
        /// Sends an abort at once, past the lock and the queue.
        /// </summary>
        void WriteAb();

        string ReadAsString();
        string ReadAsString(int timeout);
        string[] ReadCsvAsStringArray();
        string[] ReadCsvAsStringArray(int timeout);
        byte[] ReadAsByteArray(int count, int timeout);
        int ReadAsInt();
        /// <summary>
        /// Sends the command at once, even while a queue is open, and reads its reply.
        /// </summary>
        string QueryAsString(ICommand command);
        string QueryAsString(ICommand command, int timeout);

        /// <summary>
        /// Empties the instrument's error queue.
        /// </summary>
        void ClearError();
        /// <summary>
        /// Drops any reply not yet read, at once, past the lock and the queue.
        /// </summary>
        void ClearBuffer();

        void OpenQueue();
        void FlushQueue();
        void CloseQueue();
        void ResetQueue();
        void Enqueue(ICommand[] commands);

        void EnterExtendedCommandMode();
        void ExitExtendedCommandMode();

        /// <summary>
        /// Throws OfflineOperationException while the instrument cannot be reached.
        /// </summary>
        void AssertOnline();
        /// <summary>
        /// True once everything sent has been executed; false when the time runs out first.
        /// </summary>
        bool WaitForIssue(TimeSpan timeout);
        /// <summary>
        /// Waits until every output is at 0 V.
        /// </summary>
        void WaitForZero();
    }
}
