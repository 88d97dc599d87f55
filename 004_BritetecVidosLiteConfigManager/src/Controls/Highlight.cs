/*
 * Which page groups are marked in
 * each highlight mode (configuration differences, translations) and the colour of each mode; the
 * page-group renderers paint a marked group in its mode's colour. (Set, which fills the groups
 * from a device configuration view, joins with that view.)
 */
using System.Collections.Generic;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public static partial class Highlight
    {
        public static readonly Dictionary<HighlightMode, Color> HighlightColor = new Dictionary<HighlightMode, Color>
        {
            { HighlightMode.ConfigDifferences, Color.FromArgb(255, 207, 0) },
            { HighlightMode.Translations, Color.FromArgb(120, 190, 32) }
        };

        public static readonly Dictionary<HighlightMode, HashSet<string>> HighlightedGroups = new Dictionary<HighlightMode, HashSet<string>>
        {
            { HighlightMode.ConfigDifferences, new HashSet<string>() },
            { HighlightMode.Translations, new HashSet<string>() }
        };
    }
}
