/*
 * Tracks one pending request on an HttpListener: its async result, an identifier used as its
 * ToString text, and a completion flag. Every assignment to IsCompleted raises CompletedChanged,
 * even when the value does not change. Reset clears the flag without raising the event, so the
 * constructor and reuse of an entry notify no one.
 */
using System;
using System.Net;

namespace Midaro.ServiceConnector {
    class PoolEntry {

        public event EventHandler CompletedChanged;

        bool _isCompleted = false;

        public PoolEntry(HttpListener listener) {

            Listener = listener;

            Reset();
        }


        public HttpListener Listener {
            get;
            private set;
        }


        public IAsyncResult AsyncResult {
            get;
            set;
        }

        
        public bool IsCompleted {
            get {
                return _isCompleted;
            }
            set {
                _isCompleted = value;

                RaiseCompletedChanged();
            }
        }


        public void Reset() {

            _isCompleted = false;
        }


        /// <summary>
        /// The null check skips raising when no handler is subscribed.
        /// </summary>
        private void RaiseCompletedChanged() {

            if(null != CompletedChanged) 
                CompletedChanged(this, EventArgs.Empty);
        }


        public string Identifier {
            get;
            set;
        }

        
        public override string ToString() {

            return Identifier;
        }
    }
}
