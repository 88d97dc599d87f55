/*
 * The value view of a TaggedConfig record.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public abstract partial class TaggedConfig
    {
        /// <summary>The value view of a record (RcppValueView): one item per tag, its name and its read payload.</summary>
        public static List<ValueViewItem> GetValueViewItems(TaggedConfig config)
        {
            return config.Tags.Select(t => new ValueViewItem(config.GetTagName(t), t.GetValue())).ToList();
        }
    }
}
