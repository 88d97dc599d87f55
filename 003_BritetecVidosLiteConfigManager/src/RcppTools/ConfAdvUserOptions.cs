/*
 * Decodes a read-only block of user-management limits and capabilities: the maximum number of
 * users, the maximum user name and password lengths, and whether password users and certificate
 * users are supported. The values are exposed through getters and, through VVItems, to the value
 * view. Only the byte-array constructor sets the values, so an instance never changes after it is
 * built.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAdvUserOptions : IValueView, IReflectionAware
    {
        #region Fields

        uint m_maxNumberOfUsers = 0;
        uint m_maxUserNameLength = 0;
        uint m_maxPasswordLength = 0;
        bool m_passwordUserSupport = false;
        bool m_certificateUserSupport = false;

        #endregion

        #region Methods
        /// <summary>
        /// Each label is paired with the name of one of the read-only properties below.
        /// </summary>
        public string[,] VVItems
        {
            get
            {
                return new string[,] 
                {                         
                    {"Max Number Of Users", "MaxNumberOfUsers"}, 
                    {"Max User Name Length", "MaxUserNameLength"},
                    {"Max Password Length","MaxPasswordLength"},
                    {"Password User Support","PasswordUserSupport"},
                    {"Certificate User Support","CertificateUserSupport"},
                }; 
            }
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            // Parses the raw bytes and hands the instance to RcppValueView, which builds its
            // display items from the VVItems pairs.
            ConfAdvUserOptions cas = new ConfAdvUserOptions(value);
            return RcppValueView.Get(typeof(ConfAdvUserOptions), cas);
        }
        /// <summary>
        /// MaxNumberOfUsers
        /// </summary>
        public uint MaxNumberOfUsers
        {
            get { return m_maxNumberOfUsers; }
        }
        /// <summary>
        /// MaxUserNameLength
        /// </summary>
        public uint MaxUserNameLength
        {
            get { return m_maxUserNameLength; }
        }
        /// <summary>
        /// MaxPasswordLength
        /// </summary>
        public uint MaxPasswordLength
        {
            get { return m_maxPasswordLength; }
        }
        /// <summary>
        /// PasswordUserSupport
        /// </summary>
        public bool PasswordUserSupport
        {
            get { return m_passwordUserSupport; }
        }
        /// <summary>
        /// CertificateUserSupport
        /// </summary>
        public bool CertificateUserSupport
        {
            get { return m_certificateUserSupport; }
        }
        /// <summary>
        /// ConfAdvUserOptions
        /// </summary>
        /// <param name="arr">ConfAdvUserOptions as byte array</param>
        public ConfAdvUserOptions(byte[] arr)
        {
            // Layout: three UInt32 values at offsets 0, 4 and 8, then one support byte at 12 and
            // one at 13. A null array or one shorter than 14 bytes leaves every value at zero or
            // false.
            if (arr == null || arr.Length < 14)
                return;

            int i = 0;

            this.m_maxNumberOfUsers = ConvertArray.ToUInt32(arr, i);
            i += 4;
            this.m_maxUserNameLength = ConvertArray.ToUInt32(arr, i);
            i += 4;
            this.m_maxPasswordLength = ConvertArray.ToUInt32(arr, i);
            i += 4;
            // Any non-zero byte counts as true, so both 0x01 and 0xFF mean that the feature is
            // supported.
            this.m_passwordUserSupport = arr[i] > 0;
            i += 1;
            this.m_certificateUserSupport = arr[i] > 0;

        }
        #endregion


    }
}
