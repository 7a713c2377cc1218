/*
 * Rewrites an upstream capabilities XML response as it is copied to the listener's client, so that
 * service links point at the address the client used. ProcessResponse feeds the upstream body
 * stream and the client's request URL into ReplaceUrlInXml, which loads the whole document,
 * rewrites the xlink:href of OnlineResource elements and saves the result to the output stream.
 */
namespace Midaro.ServiceConnector
{
  using System;
  using System.IO;
  using System.Net;
  using System.Xml;
  using System.Xml.Linq;

  using Midaro.ServiceConnector.Diagnostics;
  using Midaro.ServiceConnector.Handlers;

  /// <summary>
  /// Replaces the host name inside either WMS or WCS capabilities documents.
  /// </summary>
  public class WmsXmlHandler : HttpResponseHandler
  {
    public WmsXmlHandler()
    {
    }

    public override void ProcessResponse(HttpListenerContext context, HttpWebResponse realResponse)
    {
      Guard.NotNull(context, "context");
      Guard.NotNull(realResponse, "realResponse");

      this.ReplaceUrlInXml(realResponse.GetResponseStream(), context.Response.OutputStream, context.Request.Url);
    }

    private void ReplaceUrlInXml(Stream sourceStream, Stream destinationStream, Uri proxyUrl)
    {
      string          noOpArgument = "?";

      using (var      xmlReader = new XmlTextReader(sourceStream))
      {
        // With no resolver, external DTDs and entities are not fetched while loading.
        xmlReader.XmlResolver = null;
        XDocument     document = XDocument.Load(xmlReader);
        XNamespace    xlinkNamespace = "http://www.w3.org/1999/xlink";
        // we either process WMS (without namespace) or WCS documents
        string[]      namespaces = new string[] { null, "http://www.opengis.net/wcs" };
        XName         onlineResourceName = null;
        for (int index = 0; index < namespaces.Length; index++)
        {
          XNamespace  ns = namespaces[index];
          // A null namespace yields a plain name, matching WMS elements that have no namespace.
          onlineResourceName = null != ns ? ns + "OnlineResource" : "OnlineResource";
          foreach (XElement element in document.Descendants(onlineResourceName))
          {
            XAttribute  attribute = element.Attribute(xlinkNamespace + "href");
            if (null == attribute)
            {
              continue;
            }
            // A relative or malformed href makes the Uri constructor throw, ending the rewrite.
            string      newValue = new Uri(attribute.Value).ReplaceUriAuthority(proxyUrl);
            if (attribute.Value.EndsWith(noOpArgument) && !newValue.EndsWith(noOpArgument))
            {
              newValue += noOpArgument;
            }

            attribute.Value = newValue;
          }
        }

        // The output is written as UTF-8, whatever the source encoding.
        using (var xmlWriter = new XmlTextWriter(destinationStream, System.Text.Encoding.UTF8))
        {
          document.Save(xmlWriter);
        }
      }
    }
  }
}
