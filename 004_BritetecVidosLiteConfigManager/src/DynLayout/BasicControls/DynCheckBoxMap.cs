/*
 * The value strings of a check
 * box, by its checked state: [0] the numeric form ("1"/"0") that devices and the grid's CSV use,
 * [1] the boolean form ("true"/"false").
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class DynCheckBoxMap
    {
        public static readonly Dictionary<bool, string[]> map = new Dictionary<bool, string[]>
        {
            { true, new[] { "1", "true" } },
            { false, new[] { "0", "false" } }
        };
    }
}
