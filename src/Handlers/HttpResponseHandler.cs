/*
 * Base for handlers that answer the listener context from the real HTTP response.
 */
using System.Net;

namespace Midaro.ServiceConnector.Handlers
{
    public abstract class HttpResponseHandler
    {
        protected HttpResponseHandler()
        {
        }

        public abstract void ProcessResponse(HttpListenerContext context, HttpWebResponse realResponse);
    }
}
