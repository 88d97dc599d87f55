/*
 * One row of the metadata table
 * (name/value), and KnownProperties, the values the program reads from it: the schema version, the
 * application that wrote last (clientapp), the column encryption settings (crypto_cipher,
 * crypto_kdf, crypto_salt as Base64, crypto_iterations) and the rights of the current user.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.SystemData.SQL.DAO
{
    public class Metadata
    {
        public string name { get; set; }
        public string value { get; set; }

        public Metadata()
        {
        }

        public Metadata(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public class KnownProperties
        {
            public int Version { get; private set; }
            public string ClientApp { get; private set; }
            public string Cipher { get; private set; }
            public string KDF { get; private set; }
            public byte[] Salt { get; private set; }
            public int Iterations { get; private set; }
            public SCDBPermissions Permissions { get; set; }

            public KnownProperties(IEnumerable<Metadata> items)
            {
                foreach (Metadata item in items) Set(item);
            }

            public void Set(Metadata item)
            {
                switch (item.name)
                {
                    case "version": Version = Int32.TryParse(item.value, out int v) ? v : 0; break;
                    case "clientapp": ClientApp = item.value; break;
                    case "crypto_cipher": Cipher = item.value; break;
                    case "crypto_kdf": KDF = item.value; break;
                    case "crypto_salt": Salt = String.IsNullOrEmpty(item.value) ? null : Convert.FromBase64String(item.value); break;
                    case "crypto_iterations": Iterations = Int32.TryParse(item.value, out int i) ? i : 0; break;
                }
            }
        }
    }
}
