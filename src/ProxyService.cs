using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Midaro.ServiceConnector.Common;
using Midaro.ServiceConnector.Configuration;
using Midaro.ServiceConnector.Diagnostics;
using Midaro.ServiceConnector.Handlers;
using Midaro.ServiceConnector.Net;
using Midaro.ServiceConnector.Windows;

namespace Midaro.ServiceConnector
{
    /// <summary>
    /// Represents effectively a proxy service.
    /// </summary>
    internal class ProxyService: IRelayProxy
    {
        /// <summary>
        /// WaitHandle that makes sure that requesting credentials is a serialized operation.
        /// </summary>
        private AutoResetEvent _requestingCredentialsEvent = new AutoResetEvent(true);
        /// <summary>
        /// The identifier of the request that requests the user credentials.
        /// </summary>
        private Guid _requestingCredentialsEventBlockerId = Guid.Empty;
        /// <summary>
        /// Contains the credentials dialog.
        /// </summary>
        private UserCredentialsDialog _credentialsDialog = null;
        /// <summary>
        /// Contains the application credentials cache.
        /// </summary>
        private List<ApplicationCredentialData> _credentialsCache = new List<ApplicationCredentialData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ProxyService"/> class.
        /// </summary>
        public ProxyService()
        {
            InitializeComponents();
        }
        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public ProxyConfiguration Configuration
        {
            get { return ProxyConfiguration.Current; }
        }
        /// <summary>
        /// Gets or sets the SSL certificate validator.
        /// </summary>
        /// <value>The SSL certificate validator.</value>
        public IssuerNameRegistry SslCertificateValidator { get; private set; }
        /// <summary>
        /// Gets or sets the default HTTP response handler.
        /// </summary>
        /// <value>The default HTTP response handler.</value>
        public HttpResponseHandler DefaultHttpResponseHandler { get; private set; }

        /// <summary>
        /// Triggered when request is handled.
        /// </summary>
        public event EventHandler<ProxyLogEntryEventArgs> RequestHandled;
        /// <summary>
        /// Triggered when remote certificate needs to be verified.
        /// </summary>
        public event EventHandler<RemoteCertificateValidationEventArgs> RemoteCertificateValidation;
        /// <summary>
        /// Triggered when unhandled exception occurs.
        /// </summary>
        public event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Initializes the components.
        /// </summary>
        private void InitializeComponents()
        {
        }
        
        /// <summary>
        /// Starts the service.
        /// </summary>
        internal void StartServiceThread()
        {
            Log.Info("Starting application at OS: {0} [{2} {1}]; {3} CPUs; Lang: {5}; .NET Version: {4};", 
                Environment.OSVersion.VersionString,
                Environment.OSVersion.ServicePack,
                Environment.OSVersion.Version.ToString(4),
                Environment.ProcessorCount,
                Environment.Version.ToString(4),
                CultureInfo.CurrentUICulture.Name);
            Log.Info("Application version: {0}", ((IRelayProxy)this).Version.ToString(4));
            
            Debug.Assert(null == _serviceThread, "Thread MUST be null");
            try
            {
                if (Initialize())
                {
                    _serviceThread = new Thread(StartInternal);
                    _serviceThread.Name = "NTService";
                    _serviceThread.Start();
                }
                else
                    StopServiceThread(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Stops the service.
        /// </summary>
        internal void StopServiceThread(bool internalRequest)
        {
            Log.Info("Terminating application, internalRequest={0}.", internalRequest);
            
            try
            {
                StopInternal();

                // A failed start calls this on the service thread itself, which then ends on its own.
                if (null != _serviceThread && _serviceThread != Thread.CurrentThread)
                    _serviceThread.Abort();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        /// <summary>
        /// Starts the service internal.
        /// Runs within separate service thread.
        /// </summary>
        private void StartInternal()
        {
            Debug.Assert (null == _listener);
            
            try
            {
                _isTerminating = false;
                
                ProxyConfiguration configuration = Configuration;

                // Validate the address against listeners
                Uri listenerAddress;
                // The listener prefix must be an absolute loopback URI, or startup throws and the
                // service is stopped.
                if (!Uri.TryCreate(configuration.Listener.Address, UriKind.Absolute, out listenerAddress) || !listenerAddress.IsLoopback)
                    throw new ArgumentOutOfRangeException ("Address cannot be validated. Only addresses with 'localhost' prefixes are allowed.");

                // Initialize configuration
                InitializeSslCertificateValidator(configuration);
                
                // Create listener
                _listener = new HttpListener();
                _listener.Prefixes.Add(configuration.Listener.Address);

                // The pool size equals the configured maximum number of connections. Each entry
                // keeps one pending BeginGetContext, which limits how many requests are accepted
                // at once.
                _pool = new PoolEntry[configuration.Listener.MaxConnection];

                InitializeRequestHandlers(configuration.Handlers);

                // The listener has to be started before the entries are recycled, because
                // recycling calls BeginGetContext on it.
                _listener.Start();
                for (int i = 0; i < _pool.Length; i++)
                {
                    PoolEntry entry = _pool[i] = new PoolEntry(_listener);
                    entry.Identifier = string.Format("PoolEntry#{0}", i);
                    entry.CompletedChanged += RecyclePoolEntry;
                    // The first recycle arms each entry. After that, the CompletedChanged event
                    // re-arms it whenever HandleRequest marks it completed.
                    RecyclePoolEntry(entry, EventArgs.Empty);
                }

                Log.Info("Listener is accepting calls.");
                Debug.Assert(_listener.IsListening);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                StopServiceThread(true);

                if (null != UnhandledException)
                    UnhandledException(this, new UnhandledExceptionEventArgs(ex, true));
            }
        }
        /// <summary>
        /// Stops the service internal.
        /// </summary>
        private void StopInternal()
        {
            _isTerminating = true;

            // (1) Detach any pending request handles (ones those haven't been completed yet).
            if (null != _pool)
            {
                // Only entries still waiting for a request are detached, so completing them does
                // not re-arm them against a closed listener. Closing the listener completes their
                // BeginGetContext; their wait handles stay open, as Mono sets them then.
                foreach (PoolEntry entry in _pool.Where(e => e != null && !e.IsCompleted))
                {
                    entry.CompletedChanged -= RecyclePoolEntry;
                }
            }

            // (2) Stop listening for new connections
            if (null != _listener)
            {
                _listener.Close();
                _listener = null;
            }

            // (3) Wait until all allocated threads are done
            const int maxTimeout = 20;
            int timeout = maxTimeout;
            // The wait loop stops when both counters reach zero or after 20 × 250 ms = 5 seconds.
            while (timeout > 0 && (_listeningThreads > 0 || _processingThreads > 0))
            {
                Thread.Sleep(250);
                timeout--;
            }
        }
        /// <summary>
        /// Recycles the pool entry.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void RecyclePoolEntry(object sender, EventArgs e)
        {
            PoolEntry entry = sender as PoolEntry;
            Guard.NotNull(entry, "entry");
            
            // Once termination has begun, entries are not re-armed. The listener may already be
            // closed and set to null.
            if (!_isTerminating)
            {
                Log.Debug("Recycling pool entry {0}.", entry);
                
                entry.Reset();
                
                entry.AsyncResult = _listener.BeginGetContext(HandleRequest, entry);
                // This counter is matched by the decrement at the start of HandleRequest.
                Interlocked.Increment(ref _listeningThreads);
            }
        }
        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="asyncResult">The async result.</param>
        private void HandleRequest(IAsyncResult asyncResult)
        {
            RequestTimer requestTimer = new RequestTimer();
            ProxyLogEntry logData = new ProxyLogEntry();
            HttpListenerContext context = null;
            PoolEntry poolEntry = null;
            
            try
            {
                Interlocked.Decrement(ref _listeningThreads);
                Interlocked.Increment(ref _processingThreads);

                // Process the request
                poolEntry = (PoolEntry)asyncResult.AsyncState;
                // While terminating, EndGetContext is skipped, because the listener has been
                // closed and that call would throw.
                if (_isTerminating)
                {
                    Log.Debug("Application is exiting, terminating listener {0}.", poolEntry);
                    // Ignore additional incoming calls
                    return;
                }
                
                context = poolEntry.Listener.EndGetContext(asyncResult);
                Guard.NotNull(context, "context");
                
                lock (_statistics)
                    _statistics.BytesReceived += context.Request.ContentLength64;

                // Handle the request
                Uri sourceRequestUri = context.Request.Url;
                // The request's authority is replaced with that of the configured real address,
                // and the path and query are kept.
                Uri destinationRequestUri = new Uri(sourceRequestUri.ReplaceUriAuthority(new Uri(Configuration.Listener.RealAddress)));

                logData.SourceUrl = sourceRequestUri;
                logData.TargetUrl = destinationRequestUri;

                Log.Debug("Forwarding request {0} to {1}.", sourceRequestUri, destinationRequestUri);

                requestTimer.RealRequest.Begin();
                HttpWebResponse destinationResponse = GetRealResponse(destinationRequestUri);
                requestTimer.RealRequest.End();

                // Headers first
                CopyHeaders(destinationResponse, context.Response);
                
                // Process response
                HttpResponseHandler responseHandler;
                // Handlers are keyed by the full ContentType string, ignoring case. A value
                // carrying a charset suffix only matches if it is configured that way.
                if (!_handlers.TryGetValue(destinationResponse.ContentType, out responseHandler))
                    responseHandler = DefaultHttpResponseHandler;

                logData.Handler = responseHandler.GetType().Name;
                
                Log.Debug("Handling response of type {0} using {1}.", destinationResponse.ContentType, logData.Handler);
                responseHandler.ProcessResponse(context, destinationResponse);
                
                // Update statistics
                lock (_statistics)
                    _statistics.BytesReceived += logData.Size = destinationResponse.ContentLength;

                logData.ContentType = destinationResponse.ContentType;
                logData.StatusCode = destinationResponse.StatusCode;
            }
            catch (Exception ex)
            {
                SendInternalError(context);
                ExceptionHandler.HandleException(ex);
            }
            finally
            {
                // Logging and the RequestHandled event are skipped during shutdown. The counters
                // and the completed flag are still updated.
                if (!_isTerminating)
                {
                    requestTimer.Method.End();

                    Log.Debug("Request handled. [size: {0}; duration: {1:N2}/{2:N2}/{3:P}; ]", 
                        logData.Size, requestTimer.Method.Duration.TotalSeconds, requestTimer.RealRequest.Duration.TotalSeconds, requestTimer.Ratio);

                    logData.Timer = requestTimer;
                    RaiseRequestHandled(logData);
                }
                
                Interlocked.Decrement(ref _processingThreads);
                // Setting the completed flag raises CompletedChanged, which re-arms this entry for
                // the next request.
                poolEntry.IsCompleted = true;
            }
        }
        /// <summary>
        /// Gets the cached credentials.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        private ApplicationCredentialData GetCachedCredentials(Uri url)
        {
            Guard.NotNull(url, "url");

            // Entries are matched on the path component only, ignoring case. Scheme, host and
            // query are not compared.
            lock (_credentialsCache)
                return _credentialsCache.Find(
                    acd => 0 == Uri.Compare(acd.Url, url, UriComponents.Path, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase));
        }
        /// <summary>
        /// Sets the credentials required.
        /// </summary>
        /// <param name="url">The source URL.</param>
        /// <param name="webResponse">The web response.</param>
        /// <returns>ApplicationCredentialData.</returns>
        private ApplicationCredentialData SetCredentialsRequired(Uri url, HttpWebResponse webResponse)
        {
            Guard.NotNull(url, "url");
            Guard.NotNull(webResponse, "webResponse");
            Debug.Assert(null == GetCachedCredentials(url));
            
            ApplicationCredentialData credentials = new ApplicationCredentialData();
            // Only scheme, authority and path are kept, so later requests that differ only by
            // query string share this entry.
            credentials.Url = new Uri(url.GetLeftPart(UriPartial.Path));
            credentials.ApplicationName = GetAuthenticationHeader(webResponse);
            credentials.IsPasswordValid = null;
            credentials.IsFromCache = false;
            credentials.Credentials = null;
            // A concurrent request for the same path may have added its entry meanwhile; that one
            // is shared.
            lock (_credentialsCache)
            {
                ApplicationCredentialData existing = GetCachedCredentials(url);
                if (null != existing)
                    return existing;
                _credentialsCache.Add(credentials);
            }
            
            return credentials;
        }
        /// <summary>
        /// Gets the authentication header.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>System.String.</returns>
        private string GetAuthenticationHeader(HttpWebResponse response)
        {
            // If the server sends no WWW-Authenticate header, the fixed text is used as the dialog
            // target.
            string header = response.Headers["WWW-Authenticate"] ?? "Service Connector";
            if (header.Contains("Basic realm"))
            {
                // For a header such as Basic realm="Sales", this yields Sales. Any other scheme
                // returns the whole header unchanged.
                Regex regex = new Regex("Basic realm=\"(?<id>.*)\"");
                Match match = regex.Match(header);
                if (match.Success)
                    return match.Result("${id}");
            }
            
            // Otherwise
            return header;
        }
        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="requestId">The identifier of the request.</param>
        /// <param name="applicationCredentialData">The application credential data.</param>
        /// <returns>System.Net.NetworkCredential.</returns>
        private NetworkCredential GetCredentials(Guid requestId, ApplicationCredentialData applicationCredentialData)
        {
            Guard.NotNull(applicationCredentialData, "applicationCredentialData");
            
            // If the entry already holds a confirmed password, it is returned at once without
            // taking the gate. This way requests for an authenticated path never queue behind an
            // open dialog.
            if (null != applicationCredentialData.IsPasswordValid && applicationCredentialData.IsPasswordValid.Value)
            {
                Debug.Assert(null != applicationCredentialData.Credentials);
                return applicationCredentialData.Credentials;
            }

            // A request that already holds the gate skips the wait on a retry. Waiting again on
            // the auto-reset event would block it forever, because only this request's own
            // confirmation sets the event.
            if (_requestingCredentialsEventBlockerId != requestId)
                _requestingCredentialsEvent.WaitOne();

            _requestingCredentialsEventBlockerId = requestId;
            
            // This is checked again after the wait because another request may have confirmed a
            // valid password for the same entry while this one was blocked. In that case no dialog
            // is shown, and the gate is released at once.
            if (null != applicationCredentialData.IsPasswordValid && applicationCredentialData.IsPasswordValid.Value)
            {
                    Debug.Assert(null != applicationCredentialData.Credentials);
                    _requestingCredentialsEventBlockerId = Guid.Empty;
                    _requestingCredentialsEvent.Set();
                    return applicationCredentialData.Credentials;
            }
            
            // inform application wait for confirmation
            applicationCredentialData.PasswordConfirmationRequired = true;

            // Show the dialog
            if (null == _credentialsDialog)
            {
                CredentialsDialogElement configuration = ProxyUIConfiguration.Current.CredentialsDialogElement;
                _credentialsDialog = new UserCredentialsDialog();

                if (!string.IsNullOrEmpty(configuration.Caption))
                    _credentialsDialog.Caption = configuration.Caption;

                if (!string.IsNullOrEmpty(configuration.Message))
                    _credentialsDialog.Message = configuration.Message;

                _credentialsDialog.SaveChecked = true;
            }

            // A stored false means the last password was rejected by the server, so the dialog is
            // shown with the incorrect-password state. A null means the state is unknown or
            // first-time, and the plain dialog is shown.
            if (null != applicationCredentialData.IsPasswordValid && !applicationCredentialData.IsPasswordValid.Value)
                _credentialsDialog.Flags = UserCredentialsDialogFlags.IncorrectPassword | UserCredentialsDialogFlags.ShowSaveCheckBox | UserCredentialsDialogFlags.AlwaysShowUI | UserCredentialsDialogFlags.ExpectConfirmation | UserCredentialsDialogFlags.GenericCredentials;
            else
                _credentialsDialog.Flags = UserCredentialsDialogFlags.ShowSaveCheckBox | UserCredentialsDialogFlags.AlwaysShowUI | UserCredentialsDialogFlags.ExpectConfirmation | UserCredentialsDialogFlags.GenericCredentials;

            _credentialsDialog.Target = applicationCredentialData.ApplicationName;

            // Manage application states & show the dialog
            
            if (_credentialsDialog.ShowDialog() != DialogResult.OK)
            {
                // A null result sends the request without credentials. The resulting 401 is then
                // caught, and because UserAborted is set, the 401 is returned as the response
                // instead of prompting again.
                applicationCredentialData.UserAborted = true;
                return null;
            }
            
            applicationCredentialData.UserAborted = false;
            return new NetworkCredential(_credentialsDialog.GetDomainUser(), _credentialsDialog.PasswordToString());
        }
        /// <summary>
        /// Confirms the credentials.
        /// </summary>
        /// <param name="credentialsRequestId">The credentials request identifier.</param>
        /// <param name="applicationCredentialData">The application credential data.</param>
        private void ConfirmCredentials(Guid credentialsRequestId, ApplicationCredentialData applicationCredentialData)
        {
            Debug.Assert(applicationCredentialData.PasswordConfirmationRequired);
            Debug.Assert(_requestingCredentialsEventBlockerId == credentialsRequestId);

            bool isPasswordValid = null != applicationCredentialData.IsPasswordValid && applicationCredentialData.IsPasswordValid.Value;
            // Credentials are cached only when valid. Note that the user name is read from User
            // here, while GetCredentials builds its credential from GetDomainUser.
            applicationCredentialData.Credentials = isPasswordValid ? new NetworkCredential(_credentialsDialog.User, _credentialsDialog.PasswordToString()) : null;
            
            _credentialsDialog.ConfirmCredentials(isPasswordValid);
            applicationCredentialData.PasswordConfirmationRequired = false;
            
            // This releases the gate taken in GetCredentials so the next waiting request can show
            // the dialog. A retry of this request then waits for the gate like any other.
            _requestingCredentialsEventBlockerId = Guid.Empty;
            _requestingCredentialsEvent.Set();
        }
        /// <summary>
        /// Gets the real response.
        /// </summary>
        /// <param name="realUrl">The real URL.</param>
        /// <returns>System.Net.HttpWebResponse.</returns>
        private HttpWebResponse GetRealResponse(Uri realUrl)
        {
            HttpWebResponse destinationResponse = null;

            // Cached credentials
            ApplicationCredentialData applicationCredentialData = GetCachedCredentials(realUrl);
            
            // Unique Request ID to identify this request tried
            Guid credentialsRequestId = Guid.NewGuid();
            int requestRetryCount = 0;
            
            while (true)
            {
                try
                {
                    // The counter is checked before it is incremented, so the loop makes at most
                    // four attempts. The fifth pass throws; for example, one unauthenticated try
                    // plus three wrong passwords ends the loop.
                    if (requestRetryCount > 3)
                        throw new WarningException(string.Format("There were too many ({1}) requests for request {0}.", realUrl, requestRetryCount));

                    requestRetryCount++;

                    WebRequest request = WebRequest.Create(realUrl);
                    if (null != applicationCredentialData)
                        request.Credentials = GetCredentials(credentialsRequestId, applicationCredentialData);
                    
                    if (null != request.Credentials)
                        Log.Debug("Request under '{0}' credentials.", ((NetworkCredential)request.Credentials).UserName);
                    
                    destinationResponse = (HttpWebResponse)request.GetResponse();
                    
                    // Any successful response counts as proof that the supplied password is valid.
                    // The finally block then stores the credentials through ConfirmCredentials.
                    if (null != applicationCredentialData)
                        applicationCredentialData.IsPasswordValid = true;
                    
                    return destinationResponse;
                }
                catch (WebException webEx)
                {
                    // 401 Unauthorized error
                    destinationResponse = webEx.Response as HttpWebResponse;
                    // For a 401 response, the cache entry is created on the first challenge or
                    // marked invalid on later ones, and the loop retries. The retry then prompts
                    // the user through GetCredentials.
                    if (null != destinationResponse && destinationResponse.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // If we got the error while trying the Credentials passed from cache, try to fetch a fresh password. Otherwise we set the Credentials to invalid
                        applicationCredentialData = applicationCredentialData ?? GetCachedCredentials(realUrl);
                        if (null == applicationCredentialData)
                            applicationCredentialData = SetCredentialsRequired(realUrl, destinationResponse);
                        else
                        {
                            // After the user cancels the dialog, the 401 is passed through to the
                            // client. IsPasswordValid is reset to null so the next request prompts
                            // again without the incorrect-password state.
                            if (applicationCredentialData.UserAborted)
                            {
                                applicationCredentialData.IsPasswordValid = null;
                                return destinationResponse;
                            }

                            applicationCredentialData.IsPasswordValid = false;
                        }
                        
                        destinationResponse.Close();
                        continue;
                    }
                    
                    // Other web errors are logged. An error status of the server is returned as its
                    // response; without one, control falls through to the next loop pass and
                    // retries until the attempt limit throws.
                    Log.Debug("Exception thrown while receiving response from '{0}'. Exception: {1}.", realUrl, webEx.ToString());
                    ExceptionHandler.HandleException(webEx);
                    if (null != destinationResponse)
                        return destinationResponse;
                }
                catch (Exception ex)
                {
                    Log.Debug("Exception thrown while receiving response from '{0}'. Exception: {1}.", realUrl, ex.ToString());
                    ExceptionHandler.HandleException(ex);
                    // A null return makes HandleRequest fail when it reads the response, and the
                    // client then gets the internal error reply.
                    return null;
                }
                finally
                {
                    // Only the request holding the credentials gate, and only while a password
                    // confirmation is pending, confirms the credentials and releases the gate.
                    // This runs after every attempt, so a successful or failed try reports the
                    // outcome to the dialog before the next waiting request may prompt.
                    if (null != applicationCredentialData && applicationCredentialData.PasswordConfirmationRequired && _requestingCredentialsEventBlockerId == credentialsRequestId)
                    {
                        ConfirmCredentials(credentialsRequestId, applicationCredentialData);
                    }
                }
            }
        }
        /// <summary>
        /// Copies the headers.
        /// </summary>
        /// <param name="sourceResponse">The source response.</param>
        /// <param name="destinationResponse">The destination response.</param>
        private void CopyHeaders(HttpWebResponse sourceResponse, HttpListenerResponse destinationResponse)
        {
            // Only the status and content type are copied. Other response headers are not passed
            // to the client.
            destinationResponse.StatusCode              = (int)sourceResponse.StatusCode;
            destinationResponse.StatusDescription       = sourceResponse.StatusDescription;
            destinationResponse.ContentType             = sourceResponse.ContentType;
        }
        /// <summary>
        /// Sends the internal error.
        /// </summary>
        /// <param name="context">The context.</param>
        private void SendInternalError(HttpListenerContext context)
        {
            try
            {
                // If context is null because the failure happened before EndGetContext, the
                // exception is caught here and only traced.
                context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                context.Response.StatusDescription = "Proxy error";
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <returns><c>true</c> if successful <c>false</c> otherwise.</returns>
        private bool Initialize()
        {
            return true;
        }

        private class SslCertificateTrust
        {
            public string Url { get; set; }
            public string Thumbprint { get; set; }
            public bool IsTrusted { get; set; }

            public SslCertificateTrust(Uri url, string thumbprint, bool isTrusted)
            {
                Url = url.GetLeftPart(UriPartial.Authority);
                Thumbprint = thumbprint;
                IsTrusted = isTrusted;
            }

            public override bool Equals(object obj)
            {
                SslCertificateTrust sslCertificateTrust = obj as SslCertificateTrust;
                if (null != sslCertificateTrust)
                {
                    // The URL is compared case-insensitively in the current culture, and the
                    // thumbprint case-insensitively by ordinal comparison.
                    return 0 == string.Compare(sslCertificateTrust.Url, Url, StringComparison.CurrentCultureIgnoreCase)
                           &&
                           0 == string.Compare(sslCertificateTrust.Thumbprint, Thumbprint, StringComparison.OrdinalIgnoreCase);
                }

                return base.Equals(obj);
            }
        }

        private Thread _serviceThread = null;
        private HttpListener _listener = null;
        private bool _isTerminating = false;
        private int _listeningThreads = 0;
        private int _processingThreads = 0;
        private PoolEntry[] _pool = null;
        private Dictionary<string, HttpResponseHandler> _handlers = null;
        private ProxyStatistics _statistics = new ProxyStatistics();

        /// <summary>
        /// WaitHandle that makes sure that requesting ssl authentication to the same servers etc.
        /// </summary>
        private AutoResetEvent _requestingSslTrust = new AutoResetEvent(true);
        /// <summary>
        /// Contains the SSL certificates that have been trusted.
        /// </summary>
        private List<SslCertificateTrust> _sslCertificatesTrust = new List<SslCertificateTrust>();
        /// <summary>
        /// Initializes the SSL certificate validator.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        private void InitializeSslCertificateValidator(ProxyConfiguration configuration)
        {
            if (null != configuration.SslCertificateValidator.Type)
            {
                SslCertificateValidator = configuration.SslCertificateValidator.CreateInstance() as IssuerNameRegistry;
                Guard.NotNull(SslCertificateValidator);
            }
            
            // This callback is added to the process-wide ServicePointManager list, so every
            // outbound TLS connection in the process passes through it. Each call to StartInternal
            // adds another copy.
            ServicePointManager.ServerCertificateValidationCallback += ((object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors) =>
            {
                // Certificates without policy errors are always accepted. The configured validator
                // and the user are consulted only for failing ones.
                if (policyErrors == SslPolicyErrors.None)
                    return true;

                // Local decision
                X509Certificate2 x509Certificate = new X509Certificate2(certificate);
                bool isTrusted = false;

                if (null != SslCertificateValidator)
                {
                    string trustedIssuerName = SslCertificateValidator.GetIssuerName(x509Certificate);
                    // The certificate is trusted only when the validator's issuer name equals the
                    // certificate's Issuer exactly, using an ordinal, case-sensitive comparison.
                    isTrusted = 0 == string.Compare(trustedIssuerName, x509Certificate.Issuer, StringComparison.Ordinal);

                    Log.Debug("Validating Server Certificate as IsTrusted={0}. [Thumbprint={1}; Name={2}; Issuer={3}]", isTrusted, x509Certificate.Thumbprint, x509Certificate.Subject, x509Certificate.Issuer);
                }

                // Otherwise
                if (!isTrusted)
                {
                    // end-user decision
                    Uri remoteUrl = null;
                    WebRequest request = sender as WebRequest;
                    if (null != request)
                        remoteUrl = request.RequestUri;
                    
                    Debug.Assert(null != remoteUrl, "RemoteURL must be filled");

                    SslCertificateTrust currentCertificateTrust = new SslCertificateTrust(remoteUrl, x509Certificate.Thumbprint, false);
                    
                    // A decision already made for the same scheme, host and port together with the
                    // same thumbprint is reused, whether it was trust or refusal, so the user is
                    // asked once per pair.
                    SslCertificateTrust existingCertificate = _sslCertificatesTrust.Find(e => currentCertificateTrust.Equals(e));
                    if (null != existingCertificate)
                        return existingCertificate.IsTrusted;

                    try
                    {
                        // Wait for other SSL exceptions to appear
                        _requestingSslTrust.WaitOne();

                        // Check trust again to avoid multiple dialogs
                        existingCertificate = _sslCertificatesTrust.Find(e => currentCertificateTrust.Equals(e));
                        if (null != existingCertificate)
                            return existingCertificate.IsTrusted;

                        RemoteCertificateValidationEventArgs eventArgs = new RemoteCertificateValidationEventArgs(certificate, chain, policyErrors, remoteUrl);
                        RaiseRemoteCertificateValidation(eventArgs);
                        // If no handler is subscribed, the decision is whatever the event
                        // arguments default to. That value is cached like a real answer.
                        isTrusted = currentCertificateTrust.IsTrusted = eventArgs.IsTrusted;
                    }
                    finally
                    {
                        _requestingSslTrust.Set();
                    }

                    // Add server certificate.
                    _sslCertificatesTrust.Add(currentCertificateTrust);
                }

                return isTrusted;
            });
        }
        /// <summary>
        /// Initializes the request handlers.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        private void InitializeRequestHandlers(ResponseHandlerCollectionElement configuration)
        {
            Guard.NotNull(configuration, "configuration");
            
            _handlers = new Dictionary<string, HttpResponseHandler>(StringComparer.OrdinalIgnoreCase);

            foreach (ResponseHandlerElement entry in configuration)
            {
                Type handlerType = Type.GetType(entry.Type);
                Guard.NotNull(handlerType, string.Format("Handler type {0} cannot be loaded.", entry.Type));
                
                HttpResponseHandler responseHandler = (HttpResponseHandler)Activator.CreateInstance(handlerType);
                
                foreach (ContentTypeElement contentType in entry.ContentTypes)
                {
                    // Adding throws if the same content type is configured twice, even under a
                    // different handler.
                    _handlers.Add(contentType.ContentType, responseHandler);
                }
            }
            
            // The default forwarding handler serves every content type that is not configured.
            DefaultHttpResponseHandler = new HttpResponseForwardHandler();
        }
        /// <summary>
        /// Raises the request handled.
        /// </summary>
        /// <param name="entry">The entry.</param>
        private void RaiseRequestHandled(IProxyLogEntry entry)
        {
            if (null == RequestHandled)
                return;
            
            RequestHandled(this, new ProxyLogEntryEventArgs(entry));
        }
        /// <summary>
        /// Raises the remote certificate validation.
        /// </summary>
        /// <param name="e">The <see cref="Midaro.ServiceConnector.RemoteCertificateValidationEventArgs"/> instance containing the event data.</param>
        private void RaiseRemoteCertificateValidation(RemoteCertificateValidationEventArgs e)
        {
            if (null == RemoteCertificateValidation)
                return;
            
            RemoteCertificateValidation(this, e);
        }
        #region IRelayProxy Members

        IRelayProxyConfiguration IRelayProxy.Configuration
        {
            get { return Configuration; }
        }

        IRelayProxyUIConfiguration IRelayProxy.ConfigurationUI
        {
            get { return ProxyUIConfiguration.Current; }
        }

        IProxyStatistics IRelayProxy.Statistics
        {
            get { return _statistics; }
        }

        Version IRelayProxy.Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        #endregion

        #region IRelayProxy Members

        void IRelayProxy.Start()
        {
            StartInternal();
        }

        void IRelayProxy.Stop()
        {
            StopInternal();
        }

        bool IRelayProxy.IsRunning
        {
            get { return null != _listener && _listener.IsListening; }
        }

        #endregion
    }
}
