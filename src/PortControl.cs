/*
 * Returns the instrument's ports to an idle state while holding the context from Cuio.LockContext.
 * Retained ports are first damped through selector wrappers in one queued batch, and the retention
 * list is then emptied. Every configured port is then idled, the code waits for completion,
 * optionally clears errors, and raises the static Idled event. The idle step runs in a finally
 * block, so it happens even if damping throws. SetUp and both Idle overloads share this path.
 */
using System;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions
{
    public class PortControl : Setup, IPortControl
    {
        // An empty handler, added once, means Idled can be raised without a null check, even when
        // no listener is attached.
        public static event EventHandler Idled = delegate { };
        public PortControl(ISetupContext context)
            : base(context)
        {
        }

        public override void SetUp()
        {
            // This matches Idle(), which always passes true to clear errors.
            this.Idle();
        }

        #region IPortControl Members

        public void Idle()
        {
            using (this.Context.Cuio.LockContext())
            {
                try
                {
                    ClearRetention();
                }
                finally
                {
                    IdleAll(true);
                }
            }
        }

        public void Idle(bool clearError)
        {
            using (this.Context.Cuio.LockContext())
            {
                try
                {
                    ClearRetention();
                }
                finally
                {
                    // Same as Idle(), except the caller decides whether the error state is
                    // cleared.
                    IdleAll(clearError);
                }
            }
        }

        public void ThrowOnErrorNoClear()
        {
            using (this.Context.Cuio.LockContext())
            {
                base.ThrowOnErrorNoClear();
            }
        }

        #endregion

        void ClearRetention()
        {
            SelectorPortWrapperCollector SelectorPortWrapperCollector =this.Context.Configuration.Accessory.SelectorPortMapProvider.Create();

            // Damp calls are queued until FlushQueue, and CloseQueue in finally closes the queue
            // even when a Damp call throws.
            this.Context.Cuio.OpenQueue();
            try
            {
                int topIndex = this.Context.Retention.Count;
                // Walks from the last entry down to index 0 and skips null entries. For example, a
                // Count of 3 visits 2, 1, then 0.
                while (topIndex > 0)
                {
                    ChannelUnitPort retainedPort = this.Context.Retention[--topIndex];
                    if (retainedPort != null)
                    {
                        SelectorPortWrapperCollector
                            .Wrap(retainedPort).Damp(this.Context.Cuio);
                    }
                }

                this.Context.Cuio.FlushQueue();

                // Waits for zero only when IsBiased reports no biased port in the configuration.
                if (!ChannelUnitPort.IsBiased(this.Context.Configuration.Ports.ToArray()))
                {
                    this.Context.Cuio.WaitForZero();
                }

                // This is reached only if every step above succeeded, so a failure leaves the
                // retention entries in place.
                this.Context.Retention.Clear();
            }
            finally
            {
                this.Context.Cuio.CloseQueue();
            }
        }

        void IdleAll(bool clearError)
        {
            ChannelUnitPort[] ports
                = this.Context.Configuration.Ports.ToArray();

            SelectorPortWrapperCollector SelectorPortWrapperCollector
                = this.Context.Configuration.Accessory.SelectorPortMapProvider.Create();

            int i = 0;
            for (; i < ports.Length; i++)
            {
                SelectorPortWrapperCollector.Wrap(ports[i]).Idle(this.Context.Cuio);
            }

            this.WaitForCompletion();

            if (clearError)
            {
                // Errors are cleared only after WaitForCompletion returns.
                this.Context.Cuio.ClearError();
            }

            // Idled is static, so listeners hear from every PortControl instance.
            Idled(this, EventArgs.Empty);
        }
    }
}
