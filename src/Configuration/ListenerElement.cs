/*
 * Describes the listener for the relay proxy: a required public address, a required real address,
 * and a connection limit. It also exposes these values through IListener.
 */
using System.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    public class ListenerElement
        : ConfigurationElement, IListener {

        
        [ConfigurationProperty("address", IsRequired = true)]
        public string Address {
            get {
                return this["address"] as string;
            }
            set {
                this["address"] = value;
            }
        }


        
        [ConfigurationProperty("realAddress", IsRequired = true)]
        public string RealAddress {
            get {
                return (string)this["realAddress"];
            }
            set {
                this["realAddress"] = value;
            }
        }


        
        /// <summary>
        /// When the maxConnection attribute is omitted, the getter returns the declared default of
        /// 5.
        /// </summary>
        [ConfigurationProperty("maxConnection", IsRequired = false, DefaultValue = 5)]
        public int MaxConnection {
            get {
                return (int)this["maxConnection"];
            }
            set {
                this["maxConnection"] = value;
            }
        }
    }
}
