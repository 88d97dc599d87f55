/*
 * Sorts repository entries by date. A folder whose whole name is digits and underscores, starting
 * with a BackupData.DateTimeFormat stamp, is dated by that stamp. Any other entry uses its last
 * write time in UTC.
 */
using System;
using System.Linq;
using System.IO;
using System.Globalization;

namespace Britetec.VidosLite.ConfigManager.Components.Repository
{
    public static class ExtensionMethods
    {
        public static DateTime Date(this FileSystemInfo value)
        {
            if (value.Attributes.HasFlag(FileAttributes.Directory))
            {
                string folder_name = value.Name;
                if (folder_name.Length >= BackupData.DateTimeFormat.Length)
                {
                    string date_portion = folder_name.Substring(0, BackupData.DateTimeFormat.Length);
                    // The stamp is read as local time and converted to UTC, so it compares with
                    // the UTC fallback. A name with any extra letters fails the character test.
                    if (value.Name.All(x => char.IsDigit(x) || x == '_') && DateTime.TryParseExact(date_portion, BackupData.DateTimeFormat, null, (DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal), out DateTime folder_date))
                    {
                        return folder_date;
                    }
                }
            }
            return value.LastWriteTimeUtc;
        }
    }
}
