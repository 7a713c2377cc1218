/*
 * Carries optional caption and message text for a credentials dialog, stored in the caption and
 * message attributes of its configuration element.
 */
using System.Configuration;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Midaro.ServiceConnector.Configuration {
    public class CredentialsDialogElement
        : ConfigurationElement {

        private static readonly byte[] _entropy = Encoding.Unicode.GetBytes("ServiceConnector");

        [ConfigurationProperty("caption", IsRequired = false)]
        public string Caption
        {
            get
            {
                // The as cast yields null instead of throwing if the stored value is not a string.
                return this["caption"] as string;
            }
            set
            {
                this["caption"] = value;
            }
        }



        [ConfigurationProperty("message", IsRequired = false)]
        public string Message
        {
            get
            {
                return this["message"] as string;
            }
            set
            {
                this["message"] = value;
            }
        }
    }
}
