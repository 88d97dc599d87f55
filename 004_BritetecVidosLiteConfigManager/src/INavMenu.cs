/*
 * Contract for a navigation menu: string-keyed list items, a maximum width, an expanded state, and
 * calls to show the items and resize.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager
{
    /// <summary>
    /// Navigation menu showing a set of list items
    /// </summary>
    internal interface INavMenu
    {
        Dictionary<string, ListItem> Items { get; }

        int MaxWidth { get; }

        ExpandedState ExpandedState { get; }

        void ShowItems();

        void UpdateSize();
    }
}
