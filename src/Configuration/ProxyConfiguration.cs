/*
 * Reads and writes the relayProxy section under midaro.serviceConnector: the listener, the
 * response handler collection and an optional SSL certificate validator type. Loading, saving and
 * refreshing all go through one static loader bound to that section path. Current returns whatever
 * the loader supplies. The explicit interface member hands the listener to
 * IRelayProxyConfiguration consumers as an IListener.
 */
using System.Configuration;
using Midaro.ServiceConnector.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    public class ProxyConfiguration 
        : ConfigurationSection, IRelayProxyConfiguration {

        /// <summary>
        /// Static and shared by every instance, so Save on any instance persists through this
        /// loader rather than through the instance it is called on.
        /// </summary>
        private static ConfigurationSectionLoader<ProxyConfiguration> _loader =
            new ConfigurationSectionLoader<ProxyConfiguration>("midaro.serviceConnector/relayProxy");

        
        public static ProxyConfiguration Current
        {
            get
            {
                return _loader.GetSection();
            }
        }

        
        public void Save() {

            _loader.Save();
        }


        
        [ConfigurationProperty("listener")]
        public ListenerElement Listener {
            get {
                return this["listener"] as ListenerElement;
            }
            set {
                this["listener"] = value;
            }
        }


        
        [ConfigurationProperty("responseHandlers")]
        public ResponseHandlerCollectionElement Handlers {
            get {
                return this["responseHandlers"] as ResponseHandlerCollectionElement;
            }
            set {
                this["responseHandlers"] = value;
            }
        }


        [ConfigurationProperty("sslCertificateValidator", IsRequired = false)]
        public CustomTypeElement SslCertificateValidator {
            get {
                return this["sslCertificateValidator"] as CustomTypeElement;
            }
            set {
                this["sslCertificateValidator"] = value;
            }
        }

        public static void Refresh() {

            _loader.Refresh();
        }


        /// <summary>
        /// Explicit implementation, so the typed ListenerElement property stays public while
        /// interface callers see only IListener.
        /// </summary>
        IListener IRelayProxyConfiguration.Listener {
            get { return Listener; }
        }
    }
}
