/*
 * A camera's recording profiles
 * (HDRecordProfiles 0x0A0D), as RcppDevice keeps them per line and the recording scheduler names
 * its profiles from them. The value holds the 10 profiles in equal blocks, each starting with the
 * profile's name (ISO-8859-1, ended by a zero byte or the block's end).
 */
using System.Collections.Generic;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class HDRecordProfiles
    {
        public const int Count = 10;

        public class HDRecordProfile
        {
            public HDRecordProfile(byte[] block)
            {
                Block = block;
                int end = System.Array.IndexOf(block, (byte)0);
                ProfileName = Encoding.GetEncoding(28591).GetString(block, 0, end < 0 ? block.Length : end);
            }

            public byte[] Block { get; }

            public string ProfileName { get; }
        }

        public HDRecordProfiles(byte[] value)
        {
            Set(value);
        }

        public HDRecordProfile[] Profile { get; private set; }

        /// <summary>Reads the profiles from the value; a value not made of 10 equal blocks gives none.</summary>
        public void Set(byte[] value)
        {
            if (value == null || value.Length == 0 || value.Length % Count != 0)
            {
                Profile = null;
                return;
            }
            int size = value.Length / Count;
            HDRecordProfile[] profiles = new HDRecordProfile[Count];
            for (int i = 0; i < Count; i++)
            {
                byte[] block = new byte[size];
                System.Array.Copy(value, i * size, block, 0, size);
                profiles[i] = new HDRecordProfile(block);
            }
            Profile = profiles;
        }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            List<ValueViewItem> items = new List<ValueViewItem>();
            HDRecordProfiles profiles = new HDRecordProfiles(value);
            if (profiles.Profile == null)
            {
                return items;
            }
            for (int i = 0; i < Count; i++)
            {
                items.Add(new ValueViewItem(string.Format("Profile {0}", i + 1), profiles.Profile[i].ProfileName));
            }
            return items;
        }
    }
}
