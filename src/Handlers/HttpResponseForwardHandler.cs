/*
 * Forwards an upstream HTTP response body to the listener's client. It copies the known content
 * length, then streams the body in 8 KB chunks and closes the client's output stream.
 */
using System.Net;
using System.IO;
using Midaro.ServiceConnector.Diagnostics;

namespace Midaro.ServiceConnector.Handlers {
    public class HttpResponseForwardHandler : HttpResponseHandler {

        
        public HttpResponseForwardHandler() {
        }


        
        public override void ProcessResponse(HttpListenerContext context, HttpWebResponse realResponse) {

            Guard.NotNull(context, "context");
            Guard.NotNull(realResponse, "realResponse");

            // HttpWebResponse reports -1 when the length is unknown, so the header is copied only
            // for a known length.
            if(realResponse.ContentLength >= 0)
                context.Response.ContentLength64 = realResponse.ContentLength;

            using(Stream body = realResponse.GetResponseStream()) { 
                
                Stream stream = context.Response.OutputStream;
                
                byte[] buffer = new byte[8192];
                
                int bytesRead = 0;

                // The final read returns 0, and writing 0 bytes is harmless, so the loop condition
                // ends the copy after that pass.
                do {

                    bytesRead = body.Read(buffer, 0, buffer.Length);

                    stream.Write(buffer, 0, bytesRead);

                } while(bytesRead > 0);

                // Closing the output stream sends the rest of the response to the client.
                stream.Close();
            }
        }
    }
}
