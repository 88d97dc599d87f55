/*
 * One user account of a device
 * (CONF_ADV_USER_SETTINGS), written when a device gets its first password and decoded for the value view
 * (RcppValueView). Layout (big-endian):
 * | offset | type | field
 * | 0 | u8 | user group (UserGroupsEn)
 * | 1 | u8 | user type (UserTypeEn)
 * | 2 | u8 | flags: bit 0 sync needed
 * | 3 | u8 | length n of the user name
 * | 4 | n bytes | user name, UTF-8
 * | 4+n | u8 | length m of the password
 * | 5+n | m bytes | password, UTF-8
 */
using System.Collections.Generic;
using System.IO;
using System.Security;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfAdvUserSettings : IValueView, IReflectionAware
    {
        public enum UserGroupsEn : byte
        {
            Live = 0,
            User = 1,
            Service = 2
        }

        public enum UserTypeEn : byte
        {
            Password = 0,
            Certificate = 1
        }

        public string UserName { get; set; } = string.Empty;
        public SecureString UserPassword { get; set; }
        public UserGroupsEn UserGroup { get; set; }
        public UserTypeEn UserType { get; set; }
        public bool SyncNeeded { get; set; }

        public string[,] VVItems => new string[,]
        {
            { "User name", "UserName" },
            { "User group", "UserGroup" },
            { "User type", "UserType" },
            { "Sync needed", "SyncNeeded" },
        };

        public ConfAdvUserSettings()
        {
        }

        /// <summary>Reads the record; the password is not kept.</summary>
        public ConfAdvUserSettings(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }
            UserGroup = (UserGroupsEn)arr[0];
            UserType = (UserTypeEn)arr[1];
            SyncNeeded = (arr[2] & 0x01) != 0;
            UserName = ConvertArray.ToStringFromUTF8(arr, 4, arr[3]);
        }

        public byte[] GetArray()
        {
            MemoryStream ms = new MemoryStream();
            byte[] name = Encoding.UTF8.GetBytes(UserName ?? string.Empty);
            ms.WriteByte((byte)UserGroup);
            ms.WriteByte((byte)UserType);
            ms.WriteByte((byte)(SyncNeeded ? 0x01 : 0x00));
            ms.WriteByte((byte)name.Length);
            ms.Write(name, 0, name.Length);
            byte[] password = new byte[0];
            if (UserPassword != null)
            {
                SecureStringTools.Use(UserPassword, s => password = Encoding.UTF8.GetBytes(s));
            }
            ms.WriteByte((byte)password.Length);
            ms.Write(password, 0, password.Length);
            return ms.ToArray();
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            return RcppValueView.Get(typeof(ConfAdvUserSettings), new ConfAdvUserSettings(value));
        }
    }
}
