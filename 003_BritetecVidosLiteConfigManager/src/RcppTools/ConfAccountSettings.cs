/*
 * Holds a storage account's settings in two forms. ConfAccountSettings maps a fixed-layout byte
 * block (type, name, user name, password, path, URL and optional flags) to fields and back, and
 * lists its members for the value view through VVItems. ConfAccountSettings2 is a tagged form: its
 * two tables give each tag number a parser and a converter, which the TaggedConfig base uses to
 * read and write values. Tag names for display come from StorageAccounts.TagID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Data;
using Mivotra.Config.ConfigManager.Shared.Tools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout;
using CM = Britetec.VidosLite.ConfigManager;

namespace Britetec.VidosLite.ConfigManager.RcppTools  
{
    public class ConfAccountSettings : IValueView, IReflectionAware
    {
        #region Fields

        /// <summary>
        /// Set uses Index to pick a fallback account name when the stored name is empty.
        /// </summary>
        public ushort Index = 0;
        public uint Type = 0;
        /// <summary>
        /// ArrLength contains the array length, from this point GetByteArr returns an array with this length
        /// </summary>
        private int m_arrLength = 0;
        public string Name = "";
        public string UserName = "";
        public string Password = "";
        public string Path = "";
        public string URL  = "";
        public bool FlagsAvailable = false;
        /// <summary>
        /// Flags only means something when FlagsAvailable is true, that is, when the block read in
        /// was at least 264 bytes.
        /// </summary>
        public ConfAccountSettingsFlagsEn Flags;
        public string FlagsString
        {
            get
            {
                return EnumTools.GetStringSetFlagsFromIntEnumValue<ConfAccountSettingsFlagsEn>(this.Flags, ',');
            }
        }
        #endregion

        #region Methods

        /// <param name="arr">ConfAccountSettings as byte array</param>
        /// <param name="index">ConfAccountSettings index in device context</param>
        public ConfAccountSettings(byte[] arr, ushort index)
        {
            // Index has to be assigned before Set runs, because Set uses it for the default name.
            this.Index = index;
            Set(arr);
        }
        /// <summary>
        /// Each row pairs a display label with the name of a member of this class. The second
        /// column must match a member name exactly.
        /// </summary>
        public string[,] VVItems { get { return new string[,] 
            {                         
                    {"Type", "Type"}, 
                    {"Name","Name"},
                    {"User Name","UserName"},
                    {"Password","Password"},
                    {"Path","Path"},
                    {"URL","URL"},
                    {"Flags","FlagsString"},
                    {"FlagsAvailable","FlagsAvailable"}, 
            }; } }

        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            // Index 0 is passed, so an empty name falls back to the name for account 0.
            ConfAccountSettings cas = new ConfAccountSettings(value, 0);
            return RcppValueView.Get(typeof(ConfAccountSettings), cas);
           
        }
        
        /// <summary>
        /// Layout by offset: Type 0-3, Name 4-35, UserName 36-99, Password 100-131, Path 132-195,
        /// URL 196-259, Flags 260-263, which makes 264 bytes in all.
        /// </summary>
        public byte[] GetByteArr()
        {
            /// the Flags are available just for little devices (26.20 --> 264 bytes)

            if (this.m_arrLength == 0)
                this.m_arrLength = 264;
            // The length comes from the last array passed to Set, so a block is written back at
            // the size it was read. It is 264 when nothing has been read.
            byte[] ret = new byte[this.m_arrLength];
            int i = 0;
            ConvertArray.FromUInt32(ref ret, i, this.Type);
            i += 4;
            if (this.Name.Length > 0)
            {
                // First cuts Name to 32 characters, then drops one character at a time until its
                // UTF-8 form fits in 32 bytes. For example, 20 two-byte letters make 40 bytes and
                // are trimmed to 16 letters. The field itself is shortened.
                if (this.Name.Length > 32) // 8 * 4 -- the dest array is UTF 8
                {
                    this.Name = this.Name.Substring(0, 32);
                }
                while (Encoding.UTF8.GetByteCount(this.Name) > 32)
                    this.Name = this.Name.Substring(0, this.Name.Length - 1);
                
                // Converting the UTF-16 bytes to UTF-8 gives the same bytes as encoding Name
                // directly as UTF-8.
                byte[] utf8Bytes = Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(Name));
                ConvertArray.Copy(ref ret, i, utf8Bytes.Length, utf8Bytes);
            }

            // The offset always moves by the whole 32-byte slot. Unused bytes stay zero, so the
            // next field starts at a fixed position.
            i += 32;
            if (this.UserName.Length > 0)
            {
                // As with Name, cutting the string here changes the field itself, so after
                // GetByteArr the object holds the shortened value.
                if (this.UserName.Length > 64)
                {
                    this.UserName = this.UserName.Substring(0, 64);
                }
                ConvertArray.FromString(ref ret, i, this.UserName.Length, this.UserName);
            }

            i += 64;
            if (this.Password.Length > 0)
            {
                if (this.Password.Length > 32)
                {
                    this.Password = this.Password.Substring(0, 32);
                }
                ConvertArray.FromString(ref ret, i, this.Password.Length, this.Password);
            }

            i += 32;
            if (this.Path.Length > 0)
            {
                if (this.Path.Length > 64)
                {
                    this.Path = this.Path.Substring(0, 64);
                }
                ConvertArray.FromString(ref ret, i, this.Path.Length, this.Path);
            }

            i += 64;
            if (this.URL.Length > 0)
            {
                if (this.URL.Length > 64)
                {
                    this.URL = this.URL.Substring(0, 64);
                }
                ConvertArray.FromString(ref ret, i, this.URL.Length, this.URL);
            }

            i += 64;
            // Flags are written only when the block that was read carried them. Otherwise bytes
            // 260 onward stay zero.
            if (this.FlagsAvailable)
                ConvertArray.FromUInt32(ref ret, i, (uint)this.Flags);
            return ret;
        }

        /// <summary>
        /// sets the member values based on byte array (arr)
        /// </summary>
        /// <param name="arr">byte array that contains the settings</param>
        public void Set(byte[] arr)
        {
            // Arrays shorter than 22 bytes are ignored, and every field keeps its previous value.
            if (arr == null || arr.Length < 22)
                return;
            // The length is remembered so that GetByteArr writes a block of the same size.
            this.m_arrLength = arr.Length;
            int i = 0;
            this.Type = ConvertArray.ToUInt32(arr, i);
            i += 4;
            // Only Name is decoded as UTF-8. The other strings go through ConvertArray.ToString.
            this.Name = ConvertArray.ToStringFromUTF8(arr, i, 32);
            if(string.IsNullOrEmpty(this.Name))
            {
                this.Name = StorageAccounts.GetAccountName(this.Index); 
            }
            i += 32;
            this.UserName = ConvertArray.ToString(arr, i, 64);
            i += 64;
            this.Password = ConvertArray.ToString(arr, i, 32);
            i += 32;
            this.Path = ConvertArray.ToString(arr, i, 64);
            i += 64;
            this.URL = ConvertArray.ToString(arr, i, 64);
            i += 64;
            // A block of 264 bytes or more has flags at offset 260. A shorter block leaves
            // FlagsAvailable as it was, which is false on a new object.
            if (arr.Length >= 264)
            {
                this.Flags = (ConfAccountSettingsFlagsEn)ConvertArray.ToUInt32(arr, i);
                this.FlagsAvailable = true;
            }
        }
        #endregion
    }

    public class ConfAccountSettings2 : TaggedConfig
    {
        #region private members

        /// <summary>
        /// Tags 1, 13 and 15 hold UInt32 values, tag 7 holds flags, and the remaining tags are
        /// secure strings. Tag 7 keeps only bit 0x01000000, so its parsed value is either 0 or
        /// 0x01000000.
        /// </summary>
        private Dictionary<UInt16, BinUtil.ParseDelegate> m_parserByTag = new Dictionary<ushort, BinUtil.ParseDelegate>()
        {
            { 1, BinUtil.Parsers[DataType.UInt32] },
            { 2, BinUtil.Parsers[DataType.SecureString] },
            { 3, BinUtil.Parsers[DataType.SecureString] },
            { 4, BinUtil.Parsers[DataType.SecureString] },
            { 5, BinUtil.Parsers[DataType.SecureString] },
            { 6, BinUtil.Parsers[DataType.SecureString] },
            { 7, (x)=> ((uint)BinUtil.Parsers[DataType.UInt32](x) & 0x01000000u) },
            { 8, BinUtil.Parsers[DataType.SecureString] },
            { 9, BinUtil.Parsers[DataType.SecureString] },
            { 10, BinUtil.Parsers[DataType.SecureString] },
            { 11, BinUtil.Parsers[DataType.SecureString] },
            { 12, BinUtil.Parsers[DataType.SecureString] },
            { 13, BinUtil.Parsers[DataType.UInt32] },
            { 14, BinUtil.Parsers[DataType.SecureString] },
            { 15, BinUtil.Parsers[DataType.UInt32] },
        };

        /// <summary>
        /// The converters mirror the parser table tag by tag, so a value read under a tag is
        /// written back in the same format.
        /// </summary>
        private Dictionary<UInt16, BinUtil.ToArrayDelegate> m_converterByTag = new Dictionary<ushort, BinUtil.ToArrayDelegate>()
        {
            { 1, BinUtil.Converters[DataType.UInt32] },
            { 2, BinUtil.Converters[DataType.SecureString] },
            { 3, BinUtil.Converters[DataType.SecureString] },
            { 4, BinUtil.Converters[DataType.SecureString] },
            { 5, BinUtil.Converters[DataType.SecureString] },
            { 6, BinUtil.Converters[DataType.SecureString] },
            { 7, (x, ms)=>
                {
                    // Turns a boolean-like input back into the single flag bit. "true" or "1"
                    // gives 0x01000000, "false" or "0" gives 0, and all other bits are written as
                    // zero.
                    uint Flags = 0;
                    // the page's check box gives "1"/"0" (or "true"/"false")
                    if(GuardedConvert.ToBoolean(x))
                        Flags |= 0x01000000u;
                    BinUtil.Converters[DataType.UInt32](Flags, ms);
                } },
            { 8, BinUtil.Converters[DataType.SecureString] },
            { 9, BinUtil.Converters[DataType.SecureString] },
            { 10, BinUtil.Converters[DataType.SecureString] },
            { 11, BinUtil.Converters[DataType.SecureString] },
            { 12, BinUtil.Converters[DataType.SecureString] },
            { 13, BinUtil.Converters[DataType.UInt32] },
            { 14, BinUtil.Converters[DataType.SecureString] },
            { 15, BinUtil.Converters[DataType.UInt32] },
        };

        protected override Dictionary<ushort, BinUtil.ParseDelegate> ParserByTag
        {
            get
            {
                return this.m_parserByTag;
            }
        }

        protected override Dictionary<ushort, BinUtil.ToArrayDelegate> ConverterByTag
        {
            get
            {
                return this.m_converterByTag;
            }
        }

        #endregion        

        public ConfAccountSettings2(byte[] data) : base(data)
        {
        }

        protected override string GetTagName(Tag tag)
        {
            // Always starts with the bracketed number, for example "[3] ". If the enum has no name
            // for the ID, or the lookup fails, only that prefix is returned.
            string tagName = $"[{tag.TagID}] ";
            try
            {
                string tag_nm = System.Enum.GetName(typeof(CM.DynLayout.StorageAccounts.TagID), tag.TagID);
                tagName += tag_nm;
            }
            catch
            {
            }
            return tagName;
        }

        public Tag Get(StorageAccounts.TagID key)
        {
            // Returns the first tag with this ID, or null when the data does not contain it.
            return this.Tags.FirstOrDefault(x => x.TagID == (ushort)key);
        }

        public object this [StorageAccounts.TagID key]
        {
            set
            {
                // A write-only indexer: the base SetValue stores the value under the tag's number.
                this.SetValue((ushort)key, value);
            }
        }

        public IEnumerable<StorageAccounts.TagID> GetAvailableTags()
        {
            foreach (var tag in this.Tags)
            {
                // Every tag present is cast, including any whose number has no name in TagID.
                yield return (CM.DynLayout.StorageAccounts.TagID)tag.TagID;
            }
        }
    }
}
