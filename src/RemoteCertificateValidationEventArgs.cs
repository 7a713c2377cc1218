/*
 * Event data for deciding whether to accept a remote certificate. The certificate, its chain, the
 * SSL policy errors and the URL are fixed by the constructor. Only IsTrusted can be set, so a
 * handler marks the certificate trusted by setting it.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace Midaro.ServiceConnector
{
    public class RemoteCertificateValidationEventArgs : EventArgs
    {
        private X509Certificate _certificate;
        private X509Chain _chain;
        private SslPolicyErrors _policyErrors;
        private Uri _url;
        private bool _isTrusted;

        public X509Certificate Certificate
        {
            get { return _certificate; }
            private set { this._certificate = value; }
        }

        public X509Chain Chain
        {
            get { return _chain; }
            private set { this._chain = value; }
        }

        public SslPolicyErrors PolicyErrors
        {
            get { return _policyErrors; }
            private set { this._policyErrors = value; }
        }

        public Uri Url
        {
            get { return _url; }
            private set { this._url = value; }
        }

        public bool IsTrusted
        {
            get { return _isTrusted; }
            // Public setter, the one value a handler writes back.
            set { this._isTrusted = value; }
        }

        public RemoteCertificateValidationEventArgs(X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors, Uri url)
        {
            this.Certificate = certificate;
            this.Chain = chain;
            this.PolicyErrors = policyErrors;
            // Starts false, so the certificate counts as untrusted unless a handler sets
            // IsTrusted.
            this.IsTrusted = false;
            this.Url = url;
        }
    }
}
