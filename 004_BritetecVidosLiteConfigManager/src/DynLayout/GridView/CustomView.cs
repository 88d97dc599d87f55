/*
 * The user's custom views
 * of the grid view. A custom view is a named list of columns (element or group CIDs) taken from
 * the device pages; each view is kept as one XML file in Config.GetCustomViewsPath() and shown as a
 * page of the page group CustomName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    /// <summary>
    /// Holds every custom view in memory, loaded from disk on first use; every read and change of
    /// the list goes through s_lock.
    /// </summary>
    internal static class CustomView
    {
        internal const string CustomName = "CustomViews";

        internal class Item
        {
            public string CID;
            public string Label;
            public int Width;
            public bool Group;
            public string GroupHeader;
            public string AuxHeader;
        }

        private static readonly object s_lock = new object();
        /// <summary>
        /// Views in ordinal file-name order; a view's position here is the index that Find and the
        /// page IDs use. Null until first read.
        /// </summary>
        private static List<KeyValuePair<string, List<Item>>> s_views;

        internal static event Action<IEnumerable<string>> customViewsChanged;

        internal static IEnumerable<string> CustomPagesNames
        {
            // Returns a copied list, so callers can enumerate the names after the lock is
            // released.
            get { lock (s_lock) { return Views.Select(v => v.Key).ToList(); } }
        }

        /// <summary>
        /// Not locked itself; each caller here already holds s_lock. The folder is read once, so
        /// later changes to the files on disk are not picked up.
        /// </summary>
        private static List<KeyValuePair<string, List<Item>>> Views
        {
            get
            {
                if (s_views == null)
                {
                    s_views = Read();
                }
                return s_views;
            }
        }

        private static string Dir => Britetec.VidosLite.Config.GetCustomViewsPath();

        /// <summary>
        /// A missing folder gives no views. Sorting the file names keeps each view's index the same
        /// from one run to the next.
        /// </summary>
        private static List<KeyValuePair<string, List<Item>>> Read()
        {
            var views = new List<KeyValuePair<string, List<Item>>>();
            if (!Directory.Exists(Dir))
            {
                return views;
            }
            foreach (string file in Directory.GetFiles(Dir, "*.xml").OrderBy(f => f, StringComparer.Ordinal))
            {
                try
                {
                    XElement root = XElement.Load(file);
                    // The view's name comes from the name attribute, or from the file name when
                    // that attribute is absent.
                    views.Add(new KeyValuePair<string, List<Item>>((string)root.Attribute("name") ?? Path.GetFileNameWithoutExtension(file),
                        root.Elements("item").Select(e => new Item
                        {
                            CID = (string)e.Attribute("cid"),
                            Label = (string)e.Attribute("label"),
                            Width = (int?)e.Attribute("width") ?? 0,
                            Group = (bool?)e.Attribute("group") ?? false,
                            GroupHeader = (string)e.Attribute("groupheader"),
                            AuxHeader = (string)e.Attribute("auxheader")
                        }).ToList()));
                }
                catch (Exception)
                {
                    // an unreadable view file is skipped
                }
            }
            return views;
        }

        /// <summary>
        /// Null texts are written as empty attributes. The file name is the view name with invalid
        /// file-name characters removed, e.g. "a:b" gives "ab.xml".
        /// </summary>
        private static void Write(string name, List<Item> items)
        {
            Directory.CreateDirectory(Dir);
            var root = new XElement("customview", new XAttribute("name", name),
                items.Select(i => new XElement("item", new XAttribute("cid", i.CID ?? ""), new XAttribute("label", i.Label ?? ""),
                    new XAttribute("width", i.Width), new XAttribute("group", i.Group),
                    new XAttribute("groupheader", i.GroupHeader ?? ""), new XAttribute("auxheader", i.AuxHeader ?? ""))));
            root.Save(Path.Combine(Dir, string.Concat(name.Split(Path.GetInvalidFileNameChars())) + ".xml"));
        }

        /// <summary>
        /// Both must agree: with views ["A", "B"], Find(1, "B") returns B's items, while Find(1,
        /// "A") and Find(5, "B") return null.
        /// </summary>
        private static List<Item> Find(int index, string label)
        {
            var views = Views;
            return index >= 0 && index < views.Count && views[index].Key == label ? views[index].Value : null;
        }

        internal static bool Exists(int index, string label, string itemCID, bool group)
        {
            lock (s_lock)
            {
                // An item counts only if both its CID and its Group flag match.
                return Find(index, label)?.Any(i => i.CID == itemCID && i.Group == group) == true;
            }
        }

        /// <summary>Adds a column (or a whole group) to the view index/label; a new name makes a new view.</summary>
        internal static void Add(int index, string label, Item item)
        {
            bool added;
            lock (s_lock)
            {
                List<Item> items = Find(index, label);
                // When no view matches index and label, a new view is appended under label.
                added = items == null;
                if (added)
                {
                    items = new List<Item>();
                    Views.Add(new KeyValuePair<string, List<Item>>(label, items));
                }
                // A duplicate (same CID and Group) is ignored, with no write and no event.
                if (items.Any(i => i.CID == item.CID && i.Group == item.Group))
                {
                    return;
                }
                items.Add(item);
                Write(label, items);
            }
            // The event is raised after the lock is released, with the current list of names.
            if (added)
            {
                customViewsChanged?.Invoke(CustomPagesNames);
            }
        }

        internal static bool Remove(int index, string label, string itemCID)
        {
            lock (s_lock)
            {
                List<Item> items = Find(index, label);
                // Removes every item with that CID, whatever its Group flag. It returns false,
                // without writing, when the view is missing or nothing matched.
                if (items == null || items.RemoveAll(i => i.CID == itemCID) == 0)
                {
                    return false;
                }
                Write(label, items);
                return true;
            }
        }

        internal static int GetWidth(int index, string label, string cid)
        {
            lock (s_lock)
            {
                // Uses the first item with that CID; returns 0 when the view or the item is
                // missing.
                return Find(index, label)?.FirstOrDefault(i => i.CID == cid)?.Width ?? 0;
            }
        }

        /// <summary>The view as a page of config: one group holding the view's columns.</summary>
        internal static ConfigXmlPage CreatePage(int index, string label, ConfigXml config)
        {
            List<Item> items;
            lock (s_lock)
            {
                // The items are copied under the lock, so the page is built without holding it.
                items = Find(index, label)?.ToList();
            }
            if (items == null)
            {
                return null;
            }
            // Index 2 gives ID "CustomViews2" and AbsoluteCID "/CustomViews2".
            var page = new ConfigXmlPage(config)
            {
                Name = label,
                ID = CustomName + index,
                PageGroup = CustomName,
                AbsoluteCID = "/" + CustomName + index
            };
            (page.Attributes as AttributesClass).Add("showOnTargetMode", "all");
            var group = GridView.CreateDefaultGroup(page);
            foreach (Item item in items)
            {
                // Only each item's CID and Label are used here; the stored widths and headers are
                // read elsewhere.
                GridView.CreateElement(page, group, item.CID, item.Label);
            }
            return page;
        }
    }
}
