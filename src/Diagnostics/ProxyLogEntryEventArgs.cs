/*
 * Event data carrying one proxy log entry, set by the constructor and read-only afterwards.
 */
using System;

namespace Midaro.ServiceConnector.Diagnostics
{
    public class ProxyLogEntryEventArgs : EventArgs
    {
        private IProxyLogEntry _entry;

        public IProxyLogEntry Entry
        {
            get { return _entry; }
            private set { this._entry = value; }
        }

        public ProxyLogEntryEventArgs(IProxyLogEntry entry)
        {
            this.Entry = entry;
        }
    }
}
