/*
 * Defines the configuration collection of handler entries. Entries are keyed by their type string,
 * compared ordinally and case-insensitively, and a lookup with an unknown key returns null.
 */
using System;
using System.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    [ConfigurationCollection(typeof(ResponseHandlerElement), AddItemName = "handler")]
    public class ResponseHandlerCollectionElement : ConfigurationElementCollection {

        
        public ResponseHandlerCollectionElement()
            : base(StringComparer.OrdinalIgnoreCase) {

        }

        
        protected override ConfigurationElement CreateNewElement() {
            return new ResponseHandlerElement();
        }

        
        protected override object GetElementKey(ConfigurationElement element) {
            return ((ResponseHandlerElement)element).Type;
        }

        
        public new ResponseHandlerElement this[string key] {
            get {
                return (ResponseHandlerElement)this.BaseGet(key);
            }
        }
    }
}
