/*
 * Remembers the last selection as either an index or a name. Item records which Set ran last, and
 * the other field keeps its earlier value.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class LastSelectedItem
    {
        public enum ItemEn
        {
            Index,
            Name
        }

        public int Index = 0;
        public ItemEn Item = ItemEn.Index;
        public string Name = "";

        public void Set(int index)
        {
            Index = index;
            Item = ItemEn.Index;
        }

        public void Set(string name)
        {
            Name = name;
            Item = ItemEn.Name;
        }
    }
}
