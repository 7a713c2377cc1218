/*
 * Read-only record of one handled proxy request: source and target URLs, size, content type,
 * handler name, HTTP status and timing.
 */
using System;
using System.Net;

namespace Midaro.ServiceConnector.Diagnostics
{
    public interface IProxyLogEntry
    {
        Uri SourceUrl { get; }

        Uri TargetUrl { get; }

        long Size { get; }

        string ContentType { get; }

        string Handler { get; }

        HttpStatusCode StatusCode { get; }

        RequestTimer Timer { get; }
    }
}
