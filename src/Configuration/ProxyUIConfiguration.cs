/*
 * Reads and writes the relayProxyUI section under midaro.serviceConnector at the per-user roaming
 * and local configuration level. The section holds the credentials dialog settings and the
 * well-known services list. Current, Save and Refresh all delegate to one static loader. The
 * interface view returns the services as an IWellKnownService array.
 */
using System.Linq;
using System.Configuration;
using System.Security.Cryptography;
using Midaro.ServiceConnector.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    public class ProxyUIConfiguration
        : ConfigurationSection, IRelayProxyUIConfiguration {

        /// <summary>
        /// PerUserRoamingAndLocal targets the user-level configuration file instead of the
        /// application-wide one, so these UI settings can differ per user.
        /// </summary>
        private static ConfigurationSectionLoader<ProxyUIConfiguration> _loader =
            new ConfigurationSectionLoader<ProxyUIConfiguration>("midaro.serviceConnector/relayProxyUI", ConfigurationUserLevel.PerUserRoamingAndLocal);

        
        public static ProxyUIConfiguration Current
        {
            get
            {
                return _loader.GetSection();
            }
        }

        
        public void Save() {

            _loader.Save();
        }



        [ConfigurationProperty("credentialsDialog", IsRequired = false)]
        public CredentialsDialogElement CredentialsDialogElement {
            get {
                return (CredentialsDialogElement)base["credentialsDialog"];
            }
            set {
                base["credentialsDialog"] = value;
            }
        }


        [ConfigurationProperty("wellKnownServices")]
        public WellKnownServiceCollectionElement WellKnownServices {
            get {
                return (WellKnownServiceCollectionElement)this["wellKnownServices"];
            }
            set {
                this["wellKnownServices"] = value;
            }
        }

        public static void Refresh() {

            _loader.Refresh();
        }

        /// <summary>
        /// Builds a new array on each access by keeping the collection items that implement
        /// IWellKnownService. WellKnownServiceElement implements it, so every configured service is
        /// included.
        /// </summary>
        IWellKnownService[] IRelayProxyUIConfiguration.KnownServices {
            get {
                return WellKnownServices.OfType<IWellKnownService>().ToArray();
            }
        }
    }
}
