#!/usr/bin/env python3
"""Stand-in for the remote service the proxy relays to (the real one can't be had here).

An HTTP server on 127.0.0.1 and the same over https on a second port, with a self-signed
certificate made with openssl at start. It answers:
  - ?SERVICE=WMS&REQUEST=GetCapabilities: a WMS capabilities document (application/vnd.ogc.wms_xml)
  - ?SERVICE=WCS&REQUEST=GetCapabilities: a WCS capabilities document (application/vnd.ogc.wcs_xml)
    Their OnlineResource links point at this server's own address as the request reached it.
  - /secure...: Basic authentication (401 with WWW-Authenticate unless the right user and password come)
  - /missing...: 404, as for a path the service does not have
  - any other path: text/plain data computed from the request's path and query.
"""
import argparse
import base64
import os
import ssl
import subprocess
import sys
import tempfile
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

WMS = """<?xml version="1.0" encoding="UTF-8"?>
<WMT_MS_Capabilities version="1.1.1" xmlns:xlink="http://www.w3.org/1999/xlink">
  <Service>
    <Name>OGC:WMS</Name>
    <Title>Stand-in map service</Title>
    <OnlineResource xlink:type="simple" xlink:href="{base}/wms"/>
  </Service>
  <Capability>
    <Request>
      <GetCapabilities>
        <Format>application/vnd.ogc.wms_xml</Format>
        <DCPType><HTTP><Get><OnlineResource xlink:type="simple" xlink:href="{base}/wms?"/></Get></HTTP></DCPType>
      </GetCapabilities>
      <GetMap>
        <Format>image/png</Format>
        <DCPType><HTTP><Get><OnlineResource xlink:type="simple" xlink:href="{base}/wms?"/></Get></HTTP></DCPType>
      </GetMap>
    </Request>
  </Capability>
</WMT_MS_Capabilities>
"""

WCS = """<?xml version="1.0" encoding="UTF-8"?>
<WCS_Capabilities version="1.0.0" xmlns="http://www.opengis.net/wcs" xmlns:xlink="http://www.w3.org/1999/xlink">
  <Service>
    <name>Stand-in coverage service</name>
    <label>Stand-in</label>
  </Service>
  <Capability>
    <Request>
      <GetCapabilities>
        <DCPType><HTTP><Get><OnlineResource xlink:type="simple" xlink:href="{base}/wcs?"/></Get></HTTP></DCPType>
      </GetCapabilities>
      <GetCoverage>
        <DCPType><HTTP><Get><OnlineResource xlink:type="simple" xlink:href="{base}/wcs"/></Get></HTTP></DCPType>
      </GetCoverage>
    </Request>
  </Capability>
</WCS_Capabilities>
"""


class Handler(BaseHTTPRequestHandler):
    scheme = "http"
    credentials = ""
    realm = ""

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k.upper(): v[-1] for k, v in parse_qs(url.query).items()}
        base = "%s://%s" % (self.scheme, self.headers.get("Host"))
        if query.get("REQUEST", "").lower() == "getcapabilities" and query.get("SERVICE", "").upper() in ("WMS", "WCS"):
            service = query["SERVICE"].upper()
            template, content_type = (WMS, "application/vnd.ogc.wms_xml") if service == "WMS" else (WCS, "application/vnd.ogc.wcs_xml")
            return self.answer(200, content_type, template.format(base=base))
        if url.path.startswith("/secure") and self.headers.get("Authorization") != "Basic " + self.credentials:
            return self.answer(401, "text/plain", "Unauthorized\n", {"WWW-Authenticate": 'Basic realm="%s"' % self.realm})
        if url.path.startswith("/missing"):
            return self.answer(404, "text/plain", "no such path: %s\n" % url.path)
        self.answer(200, "text/plain; charset=utf-8", "scheme=%s\npath=%s\nquery=%s\n" % (self.scheme, url.path, url.query))

    def answer(self, status, content_type, text, headers=None):
        body = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)


def make_certificate(folder):
    """Makes a self-signed certificate; returns the paths and the SHA-1 thumbprint."""
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-subj", "/CN=localhost", "-keyout", key, "-out", cert],
                   check=True, capture_output=True)
    fingerprint = subprocess.run(["openssl", "x509", "-in", cert, "-noout", "-fingerprint", "-sha1"],
                                 check=True, capture_output=True, text=True).stdout
    return cert, key, fingerprint.split("=", 1)[1].strip().replace(":", "")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=8086)
    parser.add_argument("--https-port", type=int, default=8443)
    parser.add_argument("--user", default="user")
    parser.add_argument("--password", default="secret")
    parser.add_argument("--realm", default="Stand-in Service")
    args = parser.parse_args()

    Handler.credentials = base64.b64encode(("%s:%s" % (args.user, args.password)).encode()).decode()
    Handler.realm = args.realm
    https_handler = type("HttpsHandler", (Handler,), {"scheme": "https"})

    cert, key, thumbprint = make_certificate(tempfile.mkdtemp(prefix="remote-service-"))
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)

    http = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    https = ThreadingHTTPServer(("127.0.0.1", args.https_port), https_handler)
    https.socket = context.wrap_socket(https.socket, server_side=True)
    threading.Thread(target=https.serve_forever, daemon=True).start()
    print("http://127.0.0.1:%d/ and https://127.0.0.1:%d/ (certificate thumbprint %s, issuer CN=localhost)"
          % (args.port, args.https_port, thumbprint), flush=True)
    try:
        http.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    sys.exit(main())
