/*
 * Read-only statistics of the proxy, currently just bytes received.
 */
namespace Midaro.ServiceConnector.Diagnostics
{
    public interface IProxyStatistics
    {
        long BytesReceived { get; }
    }
}
