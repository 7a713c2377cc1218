/*
 * Defines the configuration collection of well-known service entries together with the entry type
 * itself. Each entry has a required name and application URL. The collection is keyed by name,
 * compared ordinally and case-insensitively, so names differing only in case address the same
 * entry. Entries implement IWellKnownService, and the UI configuration exposes them to its
 * interface consumers through it.
 */
using System;
using System.Configuration;

namespace Midaro.ServiceConnector.Configuration {
    [ConfigurationCollection(typeof(WellKnownServiceElement), AddItemName = "service")]
    public class WellKnownServiceCollectionElement : ConfigurationElementCollection {

        
        public WellKnownServiceCollectionElement()
            : base(StringComparer.OrdinalIgnoreCase) {

        }

        
        protected override ConfigurationElement CreateNewElement() {
            return new WellKnownServiceElement();
        }

        
        protected override object GetElementKey(ConfigurationElement element) {
            return ((WellKnownServiceElement)element).Name;
        }

        
        /// <summary>
        /// Returns null when no entry has the given name.
        /// </summary>
        public new WellKnownServiceElement this[string key] {
            get {
                return (WellKnownServiceElement)this.BaseGet(key);
            }
        }
    }

    /// <summary>
    /// Carries one service's name and application URL, read back through IWellKnownService.
    /// </summary>
    public class WellKnownServiceElement : ConfigurationElement, IWellKnownService {

        [ConfigurationProperty("name", IsRequired = true)]
        public string Name {
            get
            {
                return this["name"] as string;
            }
            set
            {
                this["name"] = value;
            }
        }



        [ConfigurationProperty("applicationUrl", IsRequired = true)]
        public string ApplicationUrl {
            get
            {
                return this["applicationUrl"] as string;
            }
            set
            {
                this["applicationUrl"] = value;
            }
        }
    }
}
