/*
 * Declares an editor control that is filled with LUN items through SetLuns and tied to an
 * IDynControl through SetParent. It exposes its value as a read-only string and raises events to
 * apply changes and for the remove or add click.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TargetConfigCtrl
{
    public interface ITargetEditorControl
    {
        event EventHandler ApplyChanges;
        event EventHandler ClickRemoveAdd;

        bool Enabled { get; set; }
        string GuiValue { get; }

        void SetLuns(List<LunItem> items);
        void SetParent(IDynControl parent);
    }
}
