/*
 * The WS-Security UsernameToken
 * OnvifDevice puts in the SOAP header when the device does not use HTTP digest: password
 * digest = Base64(SHA-1(nonce + created + password)), with a fresh random nonce and the creation
 * time (UTC) of each digest.
 */
using System;
using System.Globalization;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    public class UsernameToken
    {
        private readonly Func<DateTime> m_clock;
        private byte[] m_nonce = new byte[0];
        private DateTime m_created;

        /// <param name="clock">the time the token is created at (the device's time); null for the local UTC time</param>
        public UsernameToken(UsernameInfo usernameInfo, Func<DateTime> clock)
        {
            UsernameInfo = usernameInfo;
            m_clock = clock;
        }

        public UsernameInfo UsernameInfo { get; }

        /// <summary>makes a new nonce and creation time and returns the digest of them with the password</summary>
        public string GetPasswordDigestAsBase64()
        {
            m_nonce = new byte[16];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(m_nonce);
            }
            m_created = (m_clock?.Invoke() ?? DateTime.UtcNow).ToUniversalTime();
            string password = string.Empty;
            if (UsernameInfo.Password != null)
            {
                SecureStringTools.UseUnsafe(UsernameInfo.Password, p => password = p);
            }
            byte[] created = Encoding.UTF8.GetBytes(GetCreatedAsString());
            byte[] pwd = Encoding.UTF8.GetBytes(password ?? string.Empty);
            byte[] all = new byte[m_nonce.Length + created.Length + pwd.Length];
            Buffer.BlockCopy(m_nonce, 0, all, 0, m_nonce.Length);
            Buffer.BlockCopy(created, 0, all, m_nonce.Length, created.Length);
            Buffer.BlockCopy(pwd, 0, all, m_nonce.Length + created.Length, pwd.Length);
            using (var sha1 = SHA1.Create())
            {
                return Convert.ToBase64String(sha1.ComputeHash(all));
            }
        }

        /// <summary>the nonce of the last digest</summary>
        public string GetNonceAsBase64()
        {
            return Convert.ToBase64String(m_nonce);
        }

        /// <summary>the creation time of the last digest, e.g. 2024-05-01T12:00:00Z</summary>
        public string GetCreatedAsString()
        {
            return m_created.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
    }
}
