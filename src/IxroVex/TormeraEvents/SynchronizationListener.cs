/*
 * Turns asynchronous jabber client callbacks into a blocking wait. The base class binds three
 * handlers once in its constructor. Each handler records the outcome and signals an
 * AutoResetEvent, and WaitOperation blocks on that event for up to 30 seconds.
 * JabberClientSyncListener attaches the handlers to a client's error, authenticate and disconnect
 * events, and Dispose detaches them again. It therefore fits a using block around a single connect
 * or close.
 */
using System;
using System.Threading;
using bedrock;
using jabber.client;
using jabber.connection;
using jabber.protocol.client;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
    //-----------------------------------------------------------------------//

    abstract class SynchronizationListener : IDisposable
    {
        //-----------------------------------------------------------------------//

        private const int WAIT_TIMEOUT_MS = 30 * 1000;

        //-----------------------------------------------------------------------//

        public abstract void Dispose();

        //-----------------------------------------------------------------------//

        public IqCB IqCallback {
            get { return iqCallback; }
        }

        public IQ LastIq {
            get { return lastIq; }
        }
        public bool WasSuccessful {
            get { return wasSuccess; }
        }

        public Exception LastException {
            get { return lastException; }
        }
        /// <summary>
        /// An AutoResetEvent stays set until a wait consumes it, so a callback that fires before
        /// WaitOne is called is not lost.
        /// </summary>
        private AutoResetEvent syncWaiter = new AutoResetEvent(false);
        private Exception lastException = null;
        private bool wasSuccess = false;
        private IQ lastIq = null;

        protected ExceptionHandler errorHandler;
        protected ObjectHandler objectHandler;
        private IqCB iqCallback;

        /// <summary>
        /// Storing the delegates lets subclasses subscribe and later unsubscribe the very same
        /// instances.
        /// </summary>
        public SynchronizationListener() {
            this.errorHandler = TheErrorHandler;
            this.objectHandler = GenericObjectHandler;
            this.iqCallback = TheIqCallback;
        }
        public bool WaitOperation() {
            // Returns wasSuccess only when signalled within 30 seconds. A timeout returns false
            // and leaves the recorded state unchanged.
            bool signalled = syncWaiter.WaitOne(WAIT_TIMEOUT_MS, false);
            if(signalled) {
                return wasSuccess;
            } else {
                Logger.Instance().WriteLog(LogLevels.LOG_WARN, "WAIT TIMEOUT");
                return false;
            }
        }

        private void TheErrorHandler(object sender, Exception ex) {
            Logger.Instance().WriteLog(LogLevels.LOG_ERROR, "TheErrorHandler - received exception: " + ex.ToString());
            this.lastException = ex;
            wasSuccess = false;
            syncWaiter.Set();
        }
        private void GenericObjectHandler(object sender) {
            this.lastException = null;
            wasSuccess = true;
            syncWaiter.Set();
        }
        /// <summary>
        /// An IQ reply counts as success: the reply is stored, then passed to objectHandler, which
        /// signals the waiter.
        /// </summary>
        private void TheIqCallback(object sender, IQ iq, object data) {
            this.lastIq = iq;
            objectHandler(sender);
        }
    }

    //-----------------------------------------------------------------------//

    class JabberClientSyncListener : SynchronizationListener
    {
        private JabberClient jc;
        public JabberClientSyncListener(JabberClient jc) {
            this.jc = jc;
            jc.OnError += errorHandler;
            // Authentication and disconnection both count as success, so a wait ends on either
            // one. Callers must check the client's own state afterwards to tell which of the two
            // happened.
            jc.OnAuthenticate += objectHandler;
            jc.OnDisconnect += objectHandler;
        }
        public override void Dispose() {
            jc.OnError -= errorHandler;
            jc.OnAuthenticate -= objectHandler;
            jc.OnDisconnect -= objectHandler;
        }
    }

    //-----------------------------------------------------------------------//

}
