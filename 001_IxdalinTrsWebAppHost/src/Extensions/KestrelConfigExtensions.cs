/*
 * Reads and writes Kestrel endpoint settings, meaning the HTTP and HTTPS URLs and the HTTPS
 * certificate, under the "Kestrel:Endpoints" keys of a configuration root. Setters write into the
 * first provider only, while getters read through the whole root, so a later provider holding the
 * same key still overrides a value just set. Every method returns null or does nothing when the
 * configuration is null, and the setters do the same when the root has no providers.
 * GetCertificateConfig packs the certificate section into a private ICertificateConfig
 * implementation.
 */
using Ixdalin.Trs.WebApp.Host.Interfaces;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;

namespace Ixdalin.Trs.WebApp.Host.Extensions
{
    public static class KestrelConfigExtensions
    {
        /// <summary>
        /// File-based certificate variant that sets the path and password and returns the same root
        /// for chaining. Subject, Store and Location keys written by the other overload stay as
        /// they were.
        /// </summary>
        public static IConfigurationRoot ConfigureCertificate(this IConfigurationRoot configuration, string path, string password, bool allowInvalid)
        {
            if (configuration == null)
            {
                return null;
            }
            var provider = configuration.Providers.FirstOrDefault();
            if (provider == null)
            {
                return null;
            }
            provider.Set("Kestrel:Endpoints:Https:Certificate:Path", path);
            provider.Set("Kestrel:Endpoints:Https:Certificate:Password", password);
            // bool.ToString writes "True" or "False", which bool.TryParse in GetCertificateConfig
            // reads back.
            provider.Set("Kestrel:Endpoints:Https:Certificate:AllowInvalid", allowInvalid.ToString());
            return configuration;
        }

        /// <summary>
        /// Store-based variant that has Kestrel find the certificate by subject in the named store
        /// and location. It also returns the root, or null when there is no root or provider.
        /// </summary>
        public static IConfigurationRoot ConfigureCertificate(this IConfigurationRoot configuration, string subject, string store, string location, bool allowInvalid)
        {
            if (configuration == null)
            {
                return null;
            }
            var provider = configuration.Providers.FirstOrDefault();
            if (provider == null)
            {
                return null;
            }
            provider.Set("Kestrel:Endpoints:Https:Certificate:Subject", subject);
            provider.Set("Kestrel:Endpoints:Https:Certificate:Store", store);
            provider.Set("Kestrel:Endpoints:Https:Certificate:Location", location);
            provider.Set("Kestrel:Endpoints:Https:Certificate:AllowInvalid", allowInvalid.ToString());
            return configuration;
        }

        public static Uri GetHttpUri(this IConfigurationRoot configuration)
        {
            if (configuration == null)
            {
                return null;
            }
            // A missing or empty value gives null; a value that is not an absolute URI makes the
            // Uri constructor throw UriFormatException.
            var value = configuration["Kestrel:Endpoints:Http:Url"];
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return new Uri(value);
        }

        public static void SetHttpUri(this IConfigurationRoot configuration, Uri uri)
        {
            if (configuration == null)
            {
                return;
            }
            var provider = configuration.Providers.FirstOrDefault();
            if (provider == null)
            {
                return;
            }
            // A null uri stores an empty string, which GetHttpUri then reads back as null.
            provider.Set("Kestrel:Endpoints:Http:Url", uri?.ToString() ?? string.Empty);
        }

        public static Uri GetHttpsUri(this IConfigurationRoot configuration)
        {
            if (configuration == null)
            {
                return null;
            }
            // Same rules as GetHttpUri, applied to the HTTPS endpoint key.
            var value = configuration["Kestrel:Endpoints:Https:Url"];
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            return new Uri(value);
        }

        public static void SetHttpsUri(this IConfigurationRoot configuration, Uri uri)
        {
            if (configuration == null)
            {
                return;
            }
            var provider = configuration.Providers.FirstOrDefault();
            if (provider == null)
            {
                return;
            }
            provider.Set("Kestrel:Endpoints:Https:Url", uri?.ToString() ?? string.Empty);
        }

        public static ICertificateConfig GetCertificateConfig(this IConfigurationRoot configuration)
        {
            if (configuration == null)
            {
                return null;
            }
            var section = configuration.GetSection("Kestrel:Endpoints:Https:Certificate");
            // Exists() is false when nothing is configured under the section, so the caller gets
            // null rather than an object whose fields are all null.
            if (section == null || !section.Exists())
            {
                return null;
            }
            return new CertificateConfig
            {
                Subject = section["Subject"],
                Store = section["Store"],
                Location = section["Location"],
                Path = section["Path"],
                Password = section["Password"],
                AllowInvalid = bool.TryParse(section["AllowInvalid"], out bool result) && result
            };
        }

        /// <summary>
        /// Plain settable holder exposed only through ICertificateConfig, because outside code
        /// cannot name this private type.
        /// </summary>
        private class CertificateConfig : ICertificateConfig
        {
            public string Subject { get; set; }
            public string Store { get; set; }
            public string Location { get; set; }
            public string Path { get; set; }
            public string Password { get; set; }
            public bool AllowInvalid { get; set; }
        }
    }
}
