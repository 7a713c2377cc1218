/*
 * Exposes the array of well-known services for the user interface.
 */
namespace Midaro.ServiceConnector.Configuration
{
    public interface IRelayProxyUIConfiguration
    {
        IWellKnownService[] KnownServices { get; }
    }
}
