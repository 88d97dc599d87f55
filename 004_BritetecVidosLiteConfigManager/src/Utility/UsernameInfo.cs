/*
 * Holds a user name as a plain string and a password as a SecureString, both readable and
 * replaceable through properties.
 */
using System.Security;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	public class UsernameInfo
	{
        private string m_userName;
        /// <summary>
        /// Only the reference is stored, so disposing the SecureString elsewhere affects this
        /// holder; nothing here disposes it.
        /// </summary>
        private SecureString m_password;
    

        /// <summary>
        /// Leaves both the name and the password null.
        /// </summary>
        public UsernameInfo(){}

        public UsernameInfo(string userName, SecureString password)
        { 
            m_userName = userName;
            m_password = password;
        }


        public string Username
        {
            get{ return m_userName; }
            set{ m_userName = value; }
        }

        public SecureString Password
        {
            get { return m_password; }
            set { m_password = value; }
        }
    }
}
