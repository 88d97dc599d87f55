/*
 * Addressing of a control
 * manager's slaves. A slave id is "cm:<key>"; keys of repeated rows are "<index>.<name>"
 * (ComposeTarget). In expressions a sibling control is named "cm::<cid>::<property>".
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class CmTarget
    {
        public string Key { get; set; }
        /// <summary>The row index of the key, -1 when it has none.</summary>
        public int Index { get; set; } = -1;
        public string Name { get; set; }
    }

    public static class ControlManagerTools
    {
        public const string Prefix = "cm:";
        public const char IndexSeparator = '.';

        public static bool IsCmID(string id)
        {
            return id != null && id.StartsWith(Prefix, StringComparison.Ordinal);
        }

        /// <summary>"cm:3.URL" gives "3.URL"; an id without the prefix is returned as it is.</summary>
        public static string GetTarget(string id)
        {
            if (id == null) return null;
            return IsCmID(id) ? id.Substring(Prefix.Length) : id;
        }

        public static string ComposeTarget(object index, string name)
        {
            return string.Format("{0}{1}{2}", index, IndexSeparator, name);
        }

        public static CmTarget Parse(IDynControl control)
        {
            return Parse(control?.Info.ID);
        }

        public static CmTarget Parse(string id)
        {
            var key = GetTarget(id) ?? string.Empty;
            var res = new CmTarget { Key = key, Name = key };
            int pos = key.IndexOf(IndexSeparator);
            int index;
            if (pos > 0 && int.TryParse(key.Substring(0, pos), out index))
            {
                res.Index = index;
                res.Name = key.Substring(pos + 1);
            }
            return res;
        }

        /// <summary>
        /// The absolute CID of the sibling named in "cm::cid::property" (or "cm:cid"), seen from
        /// the element with the given absolute CID.
        /// </summary>
        public static string GetCmAbsoluteCID(string absoluteCID, string value, string cid)
        {
            var parts = GetTarget(value).Split(new[] { "::" }, StringSplitOptions.None);
            string target = parts.Length > 1 && parts[0].Length == 0 ? parts[1] : parts[0];
            if (string.IsNullOrEmpty(target)) target = cid;
            return DynControlInstanceInfo.ToAbsoluteCID(absoluteCID, "../" + target);
        }
    }
}
