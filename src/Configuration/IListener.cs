/*
 * Listener settings: two settable addresses and a maximum connection count.
 */
namespace Midaro.ServiceConnector.Configuration
{
    public interface IListener
    {
        string Address { get; set; }

        string RealAddress { get; set; }

        int MaxConnection { get; set; }
    }
}
