/*
 * Defines a configuration collection of contentType entries, each holding a required value
 * attribute. Entries are keyed by that value, and the keys are compared ordinally without regard
 * to case, so the string indexer finds "text/html" and "TEXT/HTML" as the same entry.
 */
using System;
using System.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    [ConfigurationCollection(typeof(ContentTypeElement), AddItemName = "contentType")]
    public class ContentTypeCollectionElement : ConfigurationElementCollection {

        
        public ContentTypeCollectionElement()
            : base(StringComparer.OrdinalIgnoreCase) {

        }

        
        protected override ConfigurationElement CreateNewElement() {
            return new ContentTypeElement();
        }

        
        protected override object GetElementKey(ConfigurationElement element) {
            return ((ContentTypeElement)element).ContentType;
        }

        
        /// <summary>
        /// Hides the base indexer so callers get a typed element. BaseGet returns null for an
        /// unknown key, so a miss yields null rather than an exception.
        /// </summary>
        public new ContentTypeElement this[string key] {
            get {
                return (ContentTypeElement)this.BaseGet(key);
            }
        }
    }


    
    public class ContentTypeElement : ConfigurationElement {


        [ConfigurationProperty("value", IsRequired = true)]
        public string ContentType {
            get {
                return (string)base["value"];
            }
            set {
                base["value"] = value;
            }
        }
    }
}
