/*
 * Holds one logged proxy request: source and target URLs, body size, content type, HTTP status,
 * the name of the handler used and its request timer.
 */
using System;

namespace Midaro.ServiceConnector.Diagnostics {

    
    public class ProxyLogEntry : IProxyLogEntry {

        public Uri SourceUrl {
            get;
            set;
        }

        public Uri TargetUrl {
            get;
            set;
        }

        public long Size {
            get;
            set;
        }

        public string ContentType {
            get;
            set;
        }

        public System.Net.HttpStatusCode StatusCode {
            get;
            set;
        }

        public string Handler {
            get;
            set;
        }

        public RequestTimer Timer {
            get;
            set;
        }
    }
}
