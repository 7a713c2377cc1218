/*
 * Mutable holder of credential data for one application URL. It keeps the application name and the
 * network credentials, plus flags for whether they came from a cache, whether the password needs
 * confirming, whether it proved valid and whether the user aborted.
 */
using System;
using System.Net;

namespace Midaro.ServiceConnector.Net
{
    public class ApplicationCredentialData
    {
        private Uri _url;
        private string _applicationName;
        private NetworkCredential _credentials;
        private bool _isFromCache;
        private bool _passwordConfirmationRequired;
        /// <summary>
        /// Nullable, so null can mean validity is not yet known, apart from true or false.
        /// </summary>
        private bool? _isPasswordValid;
        private bool _userAborted;

        public ApplicationCredentialData()
        {
            // Same value a bool field already starts with.
            this.PasswordConfirmationRequired = false;
        }

        public Uri Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public string ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName = value; }
        }

        public NetworkCredential Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public bool IsFromCache
        {
            get { return _isFromCache; }
            set { _isFromCache = value; }
        }

        public bool PasswordConfirmationRequired
        {
            get { return _passwordConfirmationRequired; }
            set { _passwordConfirmationRequired = value; }
        }

        public bool? IsPasswordValid
        {
            get { return _isPasswordValid; }
            set { _isPasswordValid = value; }
        }

        public bool UserAborted
        {
            get { return _userAborted; }
            set { _userAborted = value; }
        }
    }
}
