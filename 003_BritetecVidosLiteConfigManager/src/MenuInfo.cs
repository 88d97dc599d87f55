/*
 * Describes one menu entry for list items: its label, icon, selectability and look. Defaults are
 * dark theme, hot tracking and expanding to the right.
 */
using System.Collections.Generic;

using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager {
    public class MenuInfo {
        
        public string Text;
        
        public string Icon;
        
        /// <summary>
        /// Child entries by key; each is itself a MenuInfo, so menus can nest.
        /// </summary>
        public Dictionary<string, MenuInfo> SubMenu;

        public bool Selectable;

        public bool HotTracking = true;

        public ListItem.ThemeEnum Theme = ListItem.ThemeEnum.Dark;

        public ListItem.ExpandDirection ExpandDirection = ListItem.ExpandDirection.Right;
    }
}
