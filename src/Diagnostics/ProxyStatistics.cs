/*
 * Holds a running count of bytes received by the proxy.
 */
namespace Midaro.ServiceConnector.Diagnostics {
    public class ProxyStatistics : IProxyStatistics {

        public long BytesReceived {
            get;
            set;
        }
    }
}
