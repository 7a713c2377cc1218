/*
 * Read-only pair of a service name and its application URL.
 */
namespace Midaro.ServiceConnector.Configuration
{
    public interface IWellKnownService
    {
        string ApplicationUrl { get; }

        string Name { get; }
    }
}
