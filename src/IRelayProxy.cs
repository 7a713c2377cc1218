/*
 * Contract of the relay proxy: configuration, statistics, running state and version, Start and
 * Stop. It also raises events for each handled request, for remote certificate checks and for
 * unhandled exceptions.
 */
using System;
using Midaro.ServiceConnector.Configuration;
using Midaro.ServiceConnector.Diagnostics;

namespace Midaro.ServiceConnector
{
    public interface IRelayProxy
    {
        IRelayProxyConfiguration Configuration { get; }

        IRelayProxyUIConfiguration ConfigurationUI { get; }

        IProxyStatistics Statistics { get; }

        bool IsRunning { get; }

        Version Version { get; }

        event EventHandler<ProxyLogEntryEventArgs> RequestHandled;

        event EventHandler<RemoteCertificateValidationEventArgs> RemoteCertificateValidation;

        void Start();

        void Stop();

        event EventHandler<UnhandledExceptionEventArgs> UnhandledException;
    }
}
