/*
 * Runs the relay against the remote service of the "remote" collection and checks what reaches the
 * client. For ordinary paths it checks the status, content type, body and the echoed scheme, path
 * and query. It also checks that capabilities links are rewritten to point at the listener. One
 * test gives the service a wildcard listener prefix and expects the service to refuse to run.
 */
using System;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Xunit;

namespace Midaro.ServiceConnector.Tests
{
    [Collection("remote")]
    public class RelayTests
    {
        [Fact]
        public void RelaysTheRemoteStatusContentTypeAndBodyForThePathAndQuery()
        {
            ProxyService service = Relay.Start();
            try
            {
                HttpWebResponse response = Relay.Get("/some/path?x=1&y=two");

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("text/plain; charset=utf-8", response.ContentType);
                // The remote echoes the scheme, path and query, so this body shows that the path
                // and query went through unchanged.
                Assert.Equal("scheme=http\npath=/some/path\nquery=x=1&y=two\n", Relay.Body(response));

                // An error status of the remote comes back as it is, with its body.
                response = Relay.Get("/missing/page");
                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                Assert.Equal("no such path: /missing/page\n", Relay.Body(response));
            }
            finally
            {
                service.StopServiceThread(false);
            }
        }

        [Fact]
        public void RefusesAListenerPrefixThatIsNotLoopback()
        {
            ProxyService service = new ProxyService();
            Exception raised = null;
            // Start fails on the service thread, so the exception is caught through
            // UnhandledException rather than thrown by StartServiceThread.
            service.UnhandledException += (sender, e) => raised = (Exception)e.ExceptionObject;
            service.Configuration.Listener.Address = "http://+:8085/";
            try
            {
                service.StartServiceThread();
                Ui.WaitFor(() => raised != null);

                Assert.IsType<ArgumentOutOfRangeException>(raised);
                Assert.False(((IRelayProxy)service).IsRunning);
                // Nothing listens on the port, so the request fails without a response and
                // Relay.Get lets the WebException through.
                Assert.Throws<WebException>(() => Relay.Get("/"));
            }
            finally
            {
                service.Configuration.Listener.Address = "http://localhost:8085/";
            }
        }

        [Fact]
        public void RewritesCapabilitiesLinksToTheListener()
        {
            ProxyService service = Relay.Start();
            try
            {
                foreach (string request in new[] { "/wms?SERVICE=WMS&REQUEST=GetCapabilities", "/wcs?SERVICE=WCS&REQUEST=GetCapabilities" })
                {
                    string[] links = XDocument.Parse(Relay.Body(Relay.Get(request)))
                        .Descendants().Where(e => e.Name.LocalName == "OnlineResource")
                        .Select(e => e.Attribute(XName.Get("href", "http://www.w3.org/1999/xlink")).Value).ToArray();

                    string prefix = "http://localhost:8085" + request.Substring(0, 4);
                    Assert.Contains(prefix + "?", links);
                    Assert.All(links, link => Assert.StartsWith(prefix, link));
                }
            }
            finally
            {
                service.StopServiceThread(false);
            }
        }
    }
}
