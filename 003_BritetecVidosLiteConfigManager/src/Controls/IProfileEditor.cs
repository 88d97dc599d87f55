/*
 * Declares a profile editor with value and selection events, the selected item id, selection by
 * id, clearing, and a color lookup by int value.
 */
using System;
using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IProfileEditor
    {
        event Action valueChanged;
        event Action<int> selectionChanged;
        int SelectedItem { get; }
        void SetSelected(int id, bool selected);
        void Clear();
        Color GetColor(int value);
        void ActiveProfileUsed();
    }
}
