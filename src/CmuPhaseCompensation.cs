/*
 * Runs a CMU phase compensation on a background thread, keeps the resulting correction entries,
 * and later reapplies or cancels them on the instrument. Start launches InvokeCompensation, which
 * presets the target port and polls the instrument's answer to the adjQ query. Polling ends when
 * the instrument reports OK, or when a read timeout occurs after an abort has been requested; a
 * successful run then reads back a 250-entry grid of correction data. Start, Abort, Apply,
 * Restore, Discard and FixUp all take stateMutex, and all but Abort change nothing while the
 * worker is alive. The worker reports through compensating, stateChanged and a stored exception
 * that callers collect with ThrowRuntimeException.
 */
using System;
using System.Threading;
using System.Xml.Serialization;
using Agilent.B1500.Instrumentation.Bus.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Functions.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.TalroBex.Intrinsics;
using Agilent.B1500.Instrumentation.Models.TalroBex.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.Extensions;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;

namespace Agilent.B1500.Instrumentation.Models.TalroBex.Functions {
    [XmlRoot("CmuPhaseCompensation", Namespace="Agilent.B1500.Instrumentation.Models.TalroBex.Functions")]
    public class CmuPhaseCompensation : Setup, ICmuPhaseCompensation, ICmuCalibrationConsole, IDisposable {
        /// <summary>
        /// Gets a flag indicating the necessity of Voltage Level corrections. True = Avlable, False = Unnecessary.
        /// </summary>
        [XmlIgnore]
        public bool Applicable {
            get {
                // True only while correction entries are stored; Discard and an aborted or failed
                // run reset the array to empty.
                return xxAdjData6s.Length > 0;
            }
        }
        /// <summary>
        /// Gets a flag indicating wether AdjQ Correction has been done.
        /// Specified applied is adjusted canceled correction.
        /// True = Applied, False = Canceled(or Not Applied).
        /// </summary>
        public bool Applied {
            get {
                return applied;
            }
            set {
                // Setting the flag sends nothing to the instrument; Restore is what brings the
                // instrument in line with it after loading.
                applied = value;
            }
        }
        /// <summary>
        /// Gets a flag indicating Instrument is inprogress.
        /// True = Inprogress, False = not.
        /// </summary>
        [XmlIgnore]
        public bool InProgress {
            get {
                // Reads the volatile flag the worker raises at its start and clears in its finally
                // block, so it is false again even when the run threw.
                return compensating;
            }
        }
        /// <summary>
        /// Gets a <see cref="System.Threading.AutoResetEvent"/> object
        /// which signals in order to notify change of sate of <see cref="CmuPhaseCompensation"/>.
        /// </summary>
        [XmlIgnore]
        public AutoResetEvent StateChanged {
            get {
                // One Set releases one waiter; it is set when a run starts and ends, and whenever
                // Apply, Restore or Discard flips the applied flag.
                return stateChanged;
            }
        }
        /// <summary>
        /// Gets the adjusted correction value.
        /// </summary>
        public XxAdjData6[] XxAdjData6sIO {
            get {
                return xxAdjData6s;
            }
            set {
                // Stored entries set here keep whatever channel they carry until a later FixUp
                // rewrites them to the target's channel.
                Throw.ForNullItem(value);
                xxAdjData6s = value;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuPhaseCompensation" /> class.
        /// </summary>
        public CmuPhaseCompensation()
            : this(new MfCmu()) {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CmuPhaseCompensation" /> class with the
        /// target CMU and at the object initialized.
        /// </summary>
        /// <param name="target">The <see cref="Cmu"/> object.</param>
        public CmuPhaseCompensation(Cmu target) {
            Throw.ForNull(target);
            this.target = target;
            applied = false;
            stateMutex = new Mutex();
            stateChanged = new AutoResetEvent(false);
            // The placeholder thread is never started, so compensation is never null, IsAlive
            // reports false, and Join on it throws ThreadStateException, which Abort and Dispose
            // swallow.
            compensation = new Thread(Fallback);
            compensating = false;
            aborting = false;
            status = AdjQR.Codes.OK;
            exception = null;
            // The apply, cancel and adjQ commands are built once and reused; FixChannel binds them
            // to the target channel.
            apply = new Adj() { Mode = Adj.Modes.Apply };
            cancel = new Adj() { Mode = Adj.Modes.Cancel };
            adjQ = new AdjQ();
            xxAdjData6s = new XxAdjData6[0];
            FixChannel();
        }
        /// <summary>
        /// Copies the target's channel into the three reusable commands and every stored entry; in
        /// the constructor the array is still empty, so only the commands change.
        /// </summary>
        protected void FixChannel() {
            Channel channel = target.Channel;
            apply.Channel = channel;
            cancel.Channel = channel;
            adjQ.Channel = channel;
            for(int i = 0; i < xxAdjData6s.Length; i++) {
                xxAdjData6s[i].Channel = channel;
            }
        }
        /// <summary>
        /// Releases all resources used by the <see cref="CmuPhaseCompensation" />.
        /// </summary>
        public void Dispose() {
            try {
                // Once the mutex is closed, WaitOne throws ObjectDisposedException and the method
                // returns, so a second Dispose does nothing.
                stateMutex.WaitOne();
                try {
                    try {
                        if(compensation.IsAlive) {
                            aborting = true;
                            // Join after the flag keeps the handles open until the worker has run its
                            // finally block and signalled stateChanged.
                            compensation.Join();
                        }
                    }
                    catch(ThreadStateException) {
                    }
                }
                finally {
                    stateMutex.ReleaseMutex();
                }
            }
            catch(ObjectDisposedException) {
                return;
            }
            stateChanged.Close();
            stateMutex.Close();
        }
        /// <summary>
        /// Fix up the target CMU.
        /// </summary>
        /// <param name="cmu">The <see cref="Cmu"/> object to fixup.</param>
        /// <returns>The instance that the method was called with.</returns>
        public CmuPhaseCompensation FixUp(Cmu cmu) {
            Throw.ForNull(cmu);
            stateMutex.WaitOne();
            try {
                // The worker reads target.Channel while it runs, so swapping the target mid-run is
                // refused.
                if(compensation.IsAlive) {
                    throw new InvalidOperationException();
                }
                target = cmu;
                FixChannel();
                return this;
            }
            finally {
                stateMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Start correction.
        /// </summary>
        public void Start() {
            stateMutex.WaitOne();
            try {
                // A Start during a run is ignored, not queued.
                if(compensation.IsAlive) {
                    return;
                }
                // Both are reset before launching, so a leftover abort request or an unretrieved
                // error from an earlier run cannot affect the new one.
                aborting = false;
                exception = null;
                // A Thread object cannot be restarted, so each run gets a fresh one.
                compensation = new Thread(InvokeCompensation);
                compensation.Start();
            }
            finally {
                stateMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Abort correction.
        /// </summary>
        public void Abort() {
            stateMutex.WaitOne();
            try {
                // The worker checks this flag only after a read timeout while polling the adjQ
                // answer; in other phases the run continues and Join waits for it to end. The
                // worker never takes stateMutex, so holding it across Join cannot deadlock.
                aborting = true;
                try {
                    // Before the first Start this is the never-started placeholder, whose Join
                    // throws ThreadStateException.
                    compensation.Join();
                }
                catch(ThreadStateException) {
                }
            }
            finally {
                stateMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Discard.
        /// </summary>
        public void Discard() {
            stateMutex.WaitOne();
            try {
                // Only while idle: clears the entries, sends cancel and waits for completion, and
                // signals only if the applied flag actually changed.
                if(!compensation.IsAlive) {
                    xxAdjData6s = new XxAdjData6[0];
                    CancelCompensation();
                    if(applied) {
                        applied = false;
                        stateChanged.Set();
                    }
                }
            }
            finally {
                stateMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Restore the hi-level adjustment.
        /// </summary>
        public void Restore() {
            stateMutex.WaitOne();
            try {
                if(!compensation.IsAlive) {
                    // Reapplies only when entries exist and the flag says applied; if the
                    // instrument rejects them with a SetupException, the correction is cancelled
                    // and the flag cleared so both agree.
                    if(Applicable && applied) {
                        try {
                            ApplyCompensation();
                        }
                        catch(Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SetupException) {
                            CancelCompensation();
                            applied = false;
                            stateChanged.Set();
                        }
                    }
                    else {
                        // Cancel is sent here even when the flag was already false.
                        CancelCompensation();
                        if(applied) {
                            applied = false;
                            stateChanged.Set();
                        }
                    }
                }
            }
            finally {
                stateMutex.ReleaseMutex();
            }

        }
        /// <summary>
        /// Apply the hi-level adjustment.
        /// </summary>
        public void Apply(bool cond) {
            stateMutex.WaitOne();
            try {
                if(!compensation.IsAlive) {
                    // Acts only on a change of state: Apply(true) when already applied, or
                    // Apply(false) when not, sends nothing. If ApplyCompensation throws, applied
                    // stays false and nothing is signalled.
                    if(cond) {
                        if(!applied) {
                            ApplyCompensation();
                            applied = true;
                            stateChanged.Set();
                        }
                    }
                    else {
                        if(applied) {
                            CancelCompensation();
                            applied = false;
                            stateChanged.Set();
                        }
                    }
                }
            }
            finally {
                stateMutex.ReleaseMutex();
            }

        }
        /// <summary>
        /// Throw a runtime exception thrown in the worker thread.
        /// </summary>
        public void ThrowRuntimeException() {
            // The finally clears the stored exception even as it is thrown, so each worker failure
            // surfaces once; this call does not take stateMutex.
            try {
                if(exception != null) {
                    throw exception;
                }
            }
            finally {
                exception = null;
            }
        }

        public override void SetUp() {
            // Setting up means applying the stored correction, which does nothing if it is already
            // applied or a run is active.
            Apply(true);
        }

        /// <summary>
        /// The three tables span the grid read back after a successful run: 5 levels x 10
        /// frequencies x 5 ranges gives 250 queries.
        /// </summary>
        static readonly double[] levels = {
            0.25, 0.125, 0.064, 0.032, 0.016
        };

        static readonly double[] frequencies = {
            10000.0,
            50000.0,
            120000.0,
            200000.0,
            500000.0,
            1000000.0,
            2000000.0,
            3000000.0,
            4000000.0,
            5000000.0
        };

        static readonly double[] ranges = {
            50.0, 100.0, 1000.0, 10000.0, 100000.0
        };

        /// <summary>
        /// Passed to every ReadAsString while polling the adjQ answer; each expiry is the only
        /// point where an abort request is noticed.
        /// </summary>
        const int timeout = 100;

        Cmu target;
        bool applied;
        Mutex stateMutex;
        AutoResetEvent stateChanged;
        Thread compensation;
        /// <summary>
        /// These three are volatile because the worker and caller threads touch them without a
        /// lock.
        /// </summary>
        volatile bool compensating;
        volatile bool aborting;
        volatile AdjQR.Codes status;
        /// <summary>
        /// Written by the worker, read and cleared by ThrowRuntimeException.
        /// </summary>
        Exception exception;
        Adj apply;
        Adj cancel;
        AdjQ adjQ;
        XxAdjData6[] xxAdjData6s;

        /// <summary>
        /// Writes every stored entry and then the apply command in extended command mode, checking
        /// errors after the entries and again after apply; the finally leaves extended mode even
        /// when ThrowOnError throws.
        /// </summary>
        void ApplyCompensation() {
            this.Context.Cuio.EnterExtendedCommandMode();
            try {
                for(int i = 0; i < xxAdjData6s.Length; i++) {
                    this.Context.Cuio.Write(xxAdjData6s[i]);
                }
                this.ThrowOnError();
                this.Context.Cuio.Write(apply);
                this.ThrowOnError();
            }
            finally {
                this.Context.Cuio.ExitExtendedCommandMode();
            }
        }

        void CancelCompensation() {
            // Unlike apply, cancel is sent outside extended command mode and waits for the
            // instrument to finish.
            this.Context.Cuio.Write(cancel);
            WaitForCompletion();
        }

        void InvokeCompensation() {
            try {
                // Raised and signalled before any instrument traffic, so InProgress is already
                // true when waiters wake.
                compensating = true;
                stateChanged.Set();
                status = AdjQR.Codes.OK;
                // Clearing errors and buffered replies first keeps stale output from being read as
                // this run's result.
                this.Context.Cuio.ClearError();
                this.Context.Cuio.ClearBuffer();
                PresetTargetPort();
                try {
                    this.Context.Cuio.EnterExtendedCommandMode();
                    try {
                        // PerformCompensation returns false only on abort, which resets the
                        // entries and the applied flag; on success GetCompensationData replaces
                        // both.
                        base.ExecWithCuioLockContext(() => {
                            if(PerformCompensation()) {
                                GetCompensationData();
                            }
                            else {
                                applied = false;
                                xxAdjData6s = new XxAdjData6[0];
                            }
                        });
                    }
                    catch(CmuCalibrationFailedException) {
                        // A calibration failure also discards earlier entries before rethrowing to
                        // the outer catch.
                        applied = false;
                        xxAdjData6s = new XxAdjData6[0];
                        throw;
                    }
                    finally {
                        // Extended mode is left before the port is idled, and both happen whether
                        // or not the run failed.
                        this.Context.Cuio.ExitExtendedCommandMode();
                    }
                }
                finally {
                    new PortControl(this.Context).Idle();
                }
            }
            catch(Exception e) {
                // Every failure, including errors from PresetTargetPort, is kept for
                // ThrowRuntimeException instead of escaping the thread.
                exception = e;
            }
            finally {
                compensating = false;
                stateChanged.Set();
            }
        }

        void PresetTargetPort() {
            // Sends Cn then In for the target channel and checks the error queue once, after both.
            this.Context.Cuio.Write(new Cn(target.Channel));
            this.Context.Cuio.Write(new In(target.Channel));
            this.ThrowOnError();
        }

        bool PerformCompensation() {
            // apply goes out first and the buffer is cleared before the query, so the first read
            // sees only the adjQ answer.
            this.Context.Cuio.Write(apply);
            this.Context.Cuio.ClearBuffer();
            this.Context.Cuio.Write(adjQ);
            while(true) {
                try {
                    AdjQR result = AdjQR.Parse(this.Context.Cuio.ReadAsString(timeout));
                    // For Failed, an NlsException from ThrowOnError becomes the inner cause of
                    // CmuPhaseCompensationFailedException, and any other exception it throws gives
                    // one without a cause. If ThrowOnError does not throw, break leaves only the
                    // switch and polling goes on, as it does for any code other than OK.
                    switch(status = result.Code) {
                        case AdjQR.Codes.OK:
                            return true;
                        case AdjQR.Codes.Failed:
                            try {
                                this.ThrowOnError();
                            }
                            catch(NlsException e) {
                                throw new CmuPhaseCompensationFailedException(e);
                            }
                            catch(Exception) {
                                throw new CmuPhaseCompensationFailedException();
                            }
                            break;
                    }
                }
                catch(Agilent.B1500.Instrumentation.Bus.ServiceInterface.TimeoutException) {
                    // A timeout without an abort just polls again. With aborting set, the status
                    // becomes Aborted, an abort is written, pending output dropped and cancel
                    // sent; break then exits the loop and the method returns false.
                    if(aborting) {
                        status = AdjQR.Codes.Aborted;
                        this.Context.Cuio.WriteAb();
                        this.Context.Cuio.ClearBuffer();
                        this.Context.Cuio.Write(cancel);
                        break;
                    }
                }
            }
            return false;
        }

        void GetCompensationData() {
            // Each query is written and its CSV reply parsed before the next, so results[i] pairs
            // with queries[i]. The entries are replaced only after all 250 reads succeed, so a
            // failing read leaves this method's changes unmade.
            XxAdjDataQ6[] queries = CreateDataQueries(target.Channel);
            XxAdjDataQ6R[] results = new XxAdjDataQ6R[queries.Length];
            for(int i = 0; i < queries.Length; i++) {
                this.Context.Cuio.Write(queries[i]);
                results[i] = XxAdjDataQ6R.Parse(this.Context.Cuio.ReadCsvAsStringArray());
            }
            applied = true;
            xxAdjData6s = new XxAdjData6[queries.Length];
            for(int i = 0; i < xxAdjData6s.Length; i++) {
                xxAdjData6s[i] = new XxAdjData6(queries[i], results[i]);
            }
        }

        static XxAdjDataQ6[] CreateDataQueries(Channel channel) {
            // Levels vary slowest and ranges fastest: index 0 is (0.25, 10000.0, 50.0), index 1 is
            // (0.25, 10000.0, 100.0), index 5 is (0.25, 50000.0, 50.0) and index 50 is (0.125,
            // 10000.0, 50.0).
            XxAdjDataQ6[] queries = new XxAdjDataQ6[levels.Length * frequencies.Length * ranges.Length];
            int index = 0;
            for(int i = 0; i < levels.Length; i++) {
                for(int j = 0; j < frequencies.Length; j++) {
                    for(int k = 0; k < ranges.Length; k++) {
                        queries[index++] = new XxAdjDataQ6(channel, levels[i], frequencies[j], ranges[k]);
                    }
                }
            }
            return queries;
        }

        /// <summary>
        /// Body of the placeholder thread created in the constructor; it is never started.
        /// </summary>
        static void Fallback() {
        }
    }
}
