using System.Security;
using System.Security.Cryptography;
using Britetec.VidosLite.ConfigManager;
using System.Linq;

namespace Britetec.SystemData
{
    public class EncryptionDefaults
    {
        /// <summary>
        /// Default value of the cypher mode.
        /// </summary>
        static Encryption.CipherMode cipher = Encryption.CipherMode.None;

        /// <summary>
        /// Default value of the cypher mode.
        /// </summary>
        public static Encryption.CipherMode Cipher
        {
            get
            {
                if (cipher == Encryption.CipherMode.None)
                {
                    using (Aes aes = Aes.Create())
                    {
                        switch (aes.LegalBlockSizes.Select(l => l.MaxSize).Max())
                        {
                            case 128: cipher = Encryption.CipherMode.AES_128_CBC; break;
                            case 192: cipher = Encryption.CipherMode.AES_192_CBC; break;
                            case 256: default: cipher = Encryption.CipherMode.AES_256_CBC; break;
                        }
                    }
                }

                return cipher;
            }
        }

        /// <summary>
        /// Default value of the password based key derivation function.
        /// </summary>
        public static Encryption.KeyDerivationFunction KDF => Encryption.KeyDerivationFunction.PBKDF2;

        /// <summary>
        /// Iteration value used for PBKDF2. 
        /// </summary>
        public static int Iterations { get; } = 310_000;

        private static byte[] salt = null;
        const int salt_size = 16;

        /// <summary>
        /// Defauls value for the salt for KDF.
        /// </summary>
        public static byte[] Salt
        {
            get
            {
                if (salt is null)
                {
                    // Using the recommended salt length for AES256 key.
                    salt = new byte[salt_size];
                    Encryption.RNG.GetBytes(salt, 0, salt.Length);
                }

                return salt;
            }
        }
    }
}
