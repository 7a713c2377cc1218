using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Midaro.ServiceConnector.Configuration;
using Midaro.ServiceConnector.Net;
using Xunit;

namespace Midaro.ServiceConnector.Tests
{
    public class MissingSection : ConfigurationSection
    {
        [ConfigurationProperty("value")]
        public string Value
        {
            get { return (string)this["value"]; }
            set { this["value"] = value; }
        }
    }

    /// <summary>
    /// A MarshalByRefObject created in another AppDomain runs there, so it reads that domain's own
    /// configuration load. The setter saves at once.
    /// </summary>
    public class SavedSection : MarshalByRefObject
    {
        public const string Name = "testGroup/missingSection";
        private readonly ConfigurationSectionLoader<MissingSection> loader = new ConfigurationSectionLoader<MissingSection>(Name);

        public string Value
        {
            get { return loader.GetSection().Value; }
            set
            {
                loader.GetSection().Value = value;
                loader.Save();
            }
        }
    }

    public class ConfigurationTests
    {
        // A self-signed certificate, issued to CN=Registry Test.
        private const string Certificate =
            "MIIBhTCCASugAwIBAgIUUHqhBFQGNWAdLJrLNCL4C+J/fWcwCgYIKoZIzj0EAwIwGDEWMBQGA1UEAwwNUmVnaXN0cnkgVGVzdDAeFw0yNjEyMTQwMzA1MDlaFw0zNjEy" +
            "MTEwMzA1MDlaMBgxFjAUBgNVBAMMDVJlZ2lzdHJ5IFRlc3QwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAAS4M6JdjP52w+dCLvYqhJqPsWR7SXTdX7Sf4Fy1eJmwfFgi" +
            "b8R3wTfBek+Me/ch43ECJZs2QOkrAhkWE5o0eFbGo1MwUTAdBgNVHQ4EFgQUuTi2NMbw/BX+eu2op4ZnQQn13RQwHwYDVR0jBBgwFoAUuTi2NMbw/BX+eu2op4ZnQQn1" +
            "3RQwDwYDVR0TAQH/BAUwAwEB/zAKBggqhkjOPQQDAgNIADBFAiARRCskQ+XEQEfw0u3kAOfNVj5g5huarnc0sX8CnknQKgIhAOlihg5ZzJg2vE92jOsYq7KEdwkL3vxe" +
            "tpd2mHThpjdD";

        [Fact]
        public async Task CertificateValidatorFromTheUserLevelKnowsTheListedThumbprints()
        {
            // A unique folder keeps runs apart. The finally block deletes it even when an
            // assertion fails.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                ExeConfigurationFileMap map = new ExeConfigurationFileMap
                {
                    ExeConfigFilename = Path.Combine(folder, "program.exe.config"),
                    RoamingUserConfigFilename = Path.Combine(folder, "roaming.config"),
                    LocalUserConfigFilename = Path.Combine(folder, "local.config")
                };
                // The host's own config is copied, and the validator element is inserted right
                // after the responseHandlers element.
                File.WriteAllText(map.ExeConfigFilename, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(
                    "</responseHandlers>",
                    "</responseHandlers>" +
                    "<sslCertificateValidator type=\"Midaro.ServiceConnector.Net.ConfigurationIssuerNameRegistry, Midaro.ServiceConnector\">" +
                    "<add thumbprint=\"de f5 77 7f b5 03 24 71 b3 c7 e3 dd 46 b9 ee d1 6c 2a e7 53\" name=\"CN=Registry Test\" />" +
                    "</sslCertificateValidator>"));

                // The section is read as the program reads it, at the per-user level.
                Task<IssuerNameRegistry> load = Task.Run(() => (IssuerNameRegistry)((ProxyConfiguration)ConfigurationManager
                    .OpenMappedExeConfiguration(map, ConfigurationUserLevel.PerUserRoamingAndLocal)
                    .GetSection("midaro.serviceConnector/relayProxy")).SslCertificateValidator.CreateInstance());
                // If the 20-second delay finishes first, WhenAny returns it and Assert.Same fails,
                // so a hanging load fails instead of blocking the run.
                Assert.Same(load, await Task.WhenAny(load, Task.Delay(TimeSpan.FromSeconds(20))));
                IssuerNameRegistry registry = await load;

                byte[] listed = Convert.FromBase64String(Certificate);
                Assert.Equal("CN=Registry Test", registry.GetIssuerName(new X509Certificate2(listed)));
                // The last byte lies in the signature: another thumbprint, still a certificate.
                listed[listed.Length - 1] ^= 1;
                // A thumbprint that is not listed gives null rather than a name.
                Assert.Null(registry.GetIssuerName(new X509Certificate2(listed)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ALoaderSavesTheSectionTheFileLacksAndRefreshReadsTheFileAgain()
        {
            // This writes the section into the running domain's configuration file.
            ConfigurationSectionLoader<MissingSection> loader = new ConfigurationSectionLoader<MissingSection>(SavedSection.Name);
            loader.GetSection().Value = "saved";
            loader.Save();

            // A fresh load, as at the next start, reads the section; an edit saved there is read
            // here after Refresh.
            AppDomain fresh = AppDomain.CreateDomain("next start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                SavedSection saved = (SavedSection)fresh.CreateInstanceAndUnwrap(typeof(SavedSection).Assembly.FullName, typeof(SavedSection).FullName);
                Assert.Equal("saved", saved.Value);
                saved.Value = "edited";
            }
            finally
            {
                // Unloading in finally frees the domain even when an assertion inside it fails.
                AppDomain.Unload(fresh);
            }
            // Refresh reads the file again, so the value saved from the other domain is seen here.
            loader.Refresh();
            Assert.Equal("edited", loader.GetSection().Value);
        }
    }
}
