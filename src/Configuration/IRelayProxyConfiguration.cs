/*
 * Gives access to listener settings and a Save call for them.
 */
namespace Midaro.ServiceConnector.Configuration
{
    public interface IRelayProxyConfiguration
    {
        IListener Listener { get; }

        void Save();
    }
}
