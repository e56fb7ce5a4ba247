/*
 * Serializes access to the control unit with a reentrant lock held by one thread at a time. Write
 * goes through that lock and either holds the command in the queue while a queue is open or sends
 * it at once; every send reads the status byte and raises ErrorOccurred or InterlockOpened for
 * bits that newly came on. The queue and the extended command mode are nesting counters, so only
 * the outermost open or enter and the matching close or exit take effect. LockContext returns a
 * token that must be disposed to release the lock, which is why every caller here wraps it in a
 * using block.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using TimeoutException = Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Primitives
{
    /// <summary>
    /// Renders commands onto the communicator and keeps the lock, the queue and the extended
    /// command mode of the control unit.
    /// </summary>
    public class ControlUnitIO : IControlUnitIO
    {
        /// <summary>
        /// Status byte bit set while the instrument's error queue holds an error.
        /// </summary>
        public const int StatusError = 0x20;
        /// <summary>
        /// Status byte bit set while the interlock is open.
        /// </summary>
        public const int StatusInterlockOpen = 0x80;

        /// <summary>
        /// In milliseconds; used by the reads that take no timeout and by WaitForZero.
        /// </summary>
        private const int DefaultTimeout = 10000;

        private ICommunicator communicator;
        private object sync = new object();
        /// <summary>
        /// The thread holding the lock and how many times it has taken it; depth 0 means free, and
        /// owner is set only while depth is above 0.
        /// </summary>
        private Thread owner;
        private int depth;
        /// <summary>
        /// Commands written while queueDepth is above 0 wait here until FlushQueue.
        /// </summary>
        private List<ICommand> queue = new List<ICommand>();
        private int queueDepth;
        private int extendedDepth;
        /// <summary>
        /// True while an operation-complete query has been sent and its reply not yet read.
        /// </summary>
        private bool issuePending;
        /// <summary>
        /// The status byte seen last, so that only bits that rise raise events.
        /// </summary>
        private int lastStatus;

        public event EventHandler ErrorOccurred;
        public event EventHandler InterlockOpened;

        public ControlUnitIO(ICommunicator communicator)
        {
            if (communicator == null) { throw new ArgumentNullException(nameof(communicator)); }
            this.communicator = communicator;
        }

        public double LineFrequency { get; set; } = 50;
        public bool DualHcSmuSupported { get; set; } = true;
        public double InterlockVth { get; set; } = 42;
        public bool WaitSrqOnSampling { get; set; }

        public IDisposable LockContext() => LockContext(Timeout.InfiniteTimeSpan);

        public IDisposable LockContext(TimeSpan timeout)
        {
            lock (sync)
            {
                // The owning thread only deepens its hold; any other thread waits until the depth
                // falls to 0.
                if (owner != Thread.CurrentThread)
                {
                    // DateTime.MaxValue marks a wait without limit.
                    DateTime deadline = timeout == Timeout.InfiniteTimeSpan ? DateTime.MaxValue : DateTime.UtcNow + timeout;
                    while (depth > 0)
                    {
                        // The time left is worked out again on each wake-up, because PulseAll
                        // wakes every waiter and another thread may take the lock first.
                        TimeSpan left = deadline == DateTime.MaxValue ? Timeout.InfiniteTimeSpan : deadline - DateTime.UtcNow;
                        // Monitor.Wait gives up sync while waiting and returns false when the time
                        // runs out without a pulse; the left <= 0 test catches a deadline that
                        // passed between wake-ups.
                        if (left != Timeout.InfiniteTimeSpan && left <= TimeSpan.Zero || !Monitor.Wait(sync, left))
                        {
                            throw new TimeoutException("The control unit stayed locked.");
                        }
                    }
                    owner = Thread.CurrentThread;
                }
                depth++;
            }
            return new LockToken(this);
        }

        public void Write(ICommand command)
        {
            AssertOnline();
            using (LockContext())
            {
                // Commands are added under the lock, so the queue keeps the order in which they
                // were written.
                if (queueDepth > 0) { queue.Add(command); }
                else { Send(command); }
            }
        }

        public void WriteAb()
        {
            AssertOnline();
            // Takes neither the lock nor the queue, so the abort goes out even while another
            // thread holds the lock.
            communicator.Write(new Ab().ProgramMessage);
        }

        public string ReadAsString() => ReadAsString(DefaultTimeout);

        public string ReadAsString(int timeout)
        {
            AssertOnline();
            // Does not take the lock; QueryAsString is the call that pairs a send with its read
            // under one hold.
            return communicator.ReadLine(timeout);
        }

        public string[] ReadCsvAsStringArray() => ReadCsvAsStringArray(DefaultTimeout);

        public string[] ReadCsvAsStringArray(int timeout) => ReadAsString(timeout).Split(',');

        public byte[] ReadAsByteArray(int count, int timeout)
        {
            AssertOnline();
            return communicator.ReadBytes(count, timeout);
        }

        public int ReadAsInt() => int.Parse(ReadAsString().Trim(), System.Globalization.CultureInfo.InvariantCulture);

        public string QueryAsString(ICommand command) => QueryAsString(command, DefaultTimeout);

        public string QueryAsString(ICommand command, int timeout)
        {
            AssertOnline();
            using (LockContext())
            {
                // Send and read happen under one hold, so no other thread's command can come
                // between the query and its reply.
                Send(command);
                return ReadAsString(timeout);
            }
        }

        public void ClearError()
        {
            using (LockContext())
            {
                // Reads one error at a time until the reply's code is 0.
                while (ErrQR.Parse(QueryAsString(new ErrQ())).Code != 0)
                {
                }
            }
        }

        public void ClearBuffer()
        {
            AssertOnline();
            // Clearing the buffer also throws away any unread operation-complete reply, so the
            // next WaitForIssue sends a fresh query.
            issuePending = false;
            communicator.Write(new Bc().ProgramMessage);
        }

        public void OpenQueue()
        {
            using (LockContext()) { queueDepth++; }
        }

        /// <summary>
        /// Sends what the open queue holds; the queue stays open.
        /// </summary>
        public void FlushQueue()
        {
            AssertOnline();
            using (LockContext())
            {
                // The queue is emptied before sending, and queueDepth is left as it is, so later
                // writes keep queueing.
                ICommand[] commands = queue.ToArray();
                queue.Clear();
                foreach (ICommand command in commands) { Send(command); }
            }
        }

        /// <summary>
        /// Closing the outermost queue drops whatever was not flushed.
        /// </summary>
        public void CloseQueue()
        {
            using (LockContext())
            {
                // For example, open, open, close leaves the depth at 1 and the queue kept; the
                // second close brings it to 0 and clears the queue. A close with no open does
                // nothing.
                if (queueDepth > 0 && --queueDepth == 0) { queue.Clear(); }
            }
        }

        public void ResetQueue()
        {
            using (LockContext())
            {
                // Drops every nesting level at once, whatever the depth was.
                queueDepth = 0;
                queue.Clear();
            }
        }

        public void Enqueue(ICommand[] commands)
        {
            foreach (ICommand command in commands) { Write(command); }
        }

        public void EnterExtendedCommandMode()
        {
            AssertOnline();
            using (LockContext())
            {
                // Only the first enter switches the mode on; nested ones just count.
                if (extendedDepth++ == 0) { Send(new Ext(Switch.On)); }
            }
        }

        public void ExitExtendedCommandMode()
        {
            AssertOnline();
            using (LockContext())
            {
                // Only the exit that brings the count back to 0 switches the mode off; an exit
                // without an enter does nothing.
                if (extendedDepth > 0 && --extendedDepth == 0) { Send(new Ext(Switch.Off)); }
            }
        }

        public void AssertOnline()
        {
            if (!communicator.Online) { throw new OfflineOperationException(); }
        }

        /// <summary>
        /// Sends one operation-complete query and waits for its reply over as many calls as it
        /// takes.
        /// </summary>
        public bool WaitForIssue(TimeSpan timeout)
        {
            AssertOnline();
            using (LockContext())
            {
                // After a timed-out call the earlier query is still waiting for its reply, so no
                // second query is sent and this read picks up that reply.
                if (!issuePending)
                {
                    Send(new OpcQ());
                    issuePending = true;
                }
                try
                {
                    string response = communicator.ReadLine((int)timeout.TotalMilliseconds);
                    issuePending = false;
                    return OpcQR.Parse(response).Completed;
                }
                catch (TimeoutException)
                {
                    // issuePending stays true, so the next call waits for the same reply.
                    return false;
                }
                finally
                {
                    // Runs after every attempt, including one that timed out.
                    CheckStatus();
                }
            }
        }

        /// <summary>
        /// Throws TimeoutException when the outputs are not at 0 V within the default timeout.
        /// </summary>
        public void WaitForZero()
        {
            DateTime deadline = DateTime.UtcNow.AddMilliseconds(DefaultTimeout);
            // Polls every 10 ms. The deadline is checked only after a reply other than "1", so at
            // least one query is always made.
            while (QueryAsString(new WzQ()).Trim() != "1")
            {
                if (DateTime.UtcNow > deadline) { throw new TimeoutException("The outputs did not reach 0 V."); }
                Thread.Sleep(10);
            }
        }

        private void Send(ICommand command)
        {
            communicator.Write(command.ProgramMessage);
            CheckStatus();
        }

        /// <summary>
        /// Raises the events for status bits that have come on since the last look.
        /// </summary>
        private void CheckStatus()
        {
            int status = communicator.ReadStatusByte();
            // For example, with 0x20 seen last and 0xA0 now, risen is 0x80, which raises only
            // InterlockOpened. A bit that stays set raises nothing again until it has cleared and
            // come back.
            int risen = status & ~lastStatus;
            lastStatus = status;
            if ((risen & StatusError) != 0) { ErrorOccurred?.Invoke(this, EventArgs.Empty); }
            if ((risen & StatusInterlockOpen) != 0) { InterlockOpened?.Invoke(this, EventArgs.Empty); }
        }

        private void Release()
        {
            lock (sync)
            {
                // The last release frees the lock and wakes every waiter, and each waiter checks
                // the depth again.
                if (--depth == 0)
                {
                    owner = null;
                    Monitor.PulseAll(sync);
                }
            }
        }

        private class LockToken : IDisposable
        {
            private ControlUnitIO cuio;

            public LockToken(ControlUnitIO cuio)
            {
                this.cuio = cuio;
            }

            /// <summary>
            /// Releases once, on whichever thread disposes it.
            /// </summary>
            public void Dispose()
            {
                // The exchange clears the field atomically, so of two racing Dispose calls only
                // one gets the reference.
                ControlUnitIO held = Interlocked.Exchange(ref cuio, null);
                if (held != null) { held.Release(); }
            }
        }
    }
}
