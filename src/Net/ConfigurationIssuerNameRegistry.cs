/*
 * Maps X.509 certificates to issuer names. The always-trust registry returns the certificate's own
 * Issuer for any non-null certificate. The configuration registry answers only for thumbprints it
 * has been given, either through AddTrustedIssuer or from a list of add elements with thumbprint
 * and name attributes. For an unregistered certificate it returns null. Registered thumbprints
 * live in a dictionary that compares keys with ThumbprintKeyComparer. Each registration rejects
 * empty values and a thumbprint already present, and strips spaces before the value is stored.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using Midaro.ServiceConnector.Diagnostics;
using Midaro.ServiceConnector.Security.Cryptography;

namespace Midaro.ServiceConnector.Net {
    
    public abstract class IssuerNameRegistry {

        public abstract string GetIssuerName(X509Certificate2 certificate);
    }


    
    public class AlwaysTrustIssuerNameRegistry : IssuerNameRegistry {

        public override string GetIssuerName(X509Certificate2 certificate) {

            Guard.NotNull(certificate);

            return certificate.Issuer;
        }
    }


    
    public class ConfigurationIssuerNameRegistry : IssuerNameRegistry {
        public ConfigurationIssuerNameRegistry() {

            ConfiguredTrustedIssuers = new Dictionary<string, string>(
                new ThumbprintKeyComparer());
        }


        /// <summary>
        /// Each node must be named exactly "add" (ordinal, case-sensitive), and both attributes
        /// must be present and non-empty, or its Guard stops construction.
        /// </summary>
        public ConfigurationIssuerNameRegistry(XmlNodeList customConfiguration)
            : this() {

            foreach (XmlNode node in customConfiguration) {

                Guard.True(0 == String.Compare(node.Name, "add", StringComparison.Ordinal),
                           "Element must have name 'add'.");

                XmlAttribute thumbprintAttribute = node.Attributes["thumbprint"];
                XmlAttribute nameAttribute = node.Attributes["name"];

                Guard.NotNull(thumbprintAttribute, "thumbprint");
                Guard.NotEmpty(thumbprintAttribute.Value, "thumbprint");

                Guard.NotNull(nameAttribute, "name");
                Guard.NotEmpty(nameAttribute.Value, "name");

                AddTrustedIssuer(thumbprintAttribute.Value, nameAttribute.Value);
            }
        }


        
        public IDictionary<string, string> ConfiguredTrustedIssuers
        {
            get;
            private set;
        }


        
        public void AddTrustedIssuer(string certificateThumbprint, string issuerName) {

            Guard.NotEmpty(certificateThumbprint, "certificateThumbprint");
            Guard.NotEmpty(issuerName, "issuerName");            
            // For example, "AB CD 12" passes this check and is then stored as "ABCD12".
            Guard.True(!ConfiguredTrustedIssuers.ContainsKey(certificateThumbprint), String.Format("Thumbprint {0} is already defined.", certificateThumbprint));

            // Trim spaces as they might be visual delimiters and 
            // shouldn't be used for hex to hash comparison
            certificateThumbprint = certificateThumbprint.Replace(" ", String.Empty);

            ConfiguredTrustedIssuers.Add(certificateThumbprint, issuerName);
        }


        
        public override string GetIssuerName(X509Certificate2 certificate) {

            Guard.NotNull(certificate);

            string thumbprint = certificate.Thumbprint;

            // Null signals that the certificate's thumbprint was never registered.
            if (ConfiguredTrustedIssuers.ContainsKey(thumbprint))
                return ConfiguredTrustedIssuers[thumbprint];
            else
                return null;
        }
    }
}
