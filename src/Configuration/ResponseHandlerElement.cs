/*
 * Configures one response handler: a required key type string and a required nested collection of
 * the content types the handler applies to.
 */
using System;
using System.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    public class ResponseHandlerElement : ConfigurationElement {

        
        [ConfigurationProperty("type", IsRequired = true, IsKey = true)]
        public string Type {
            get {
                return (string)this["type"];
            }
            set {
                this["type"] = value;
            }
        }


        [ConfigurationProperty("contentTypes", IsRequired = true)]
        public ContentTypeCollectionElement ContentTypes {
            get {
                return (ContentTypeCollectionElement)this["contentTypes"];
            }
            set {
                this["contentTypes"] = value;
            }
        }
    }
}
