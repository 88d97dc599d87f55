/*
 * A control that holds other
 * page controls (IControlGroup), and one that takes layout attributes (IAttributes).
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces
{
    public interface IControlGroup
    {
        IEnumerable<IDynControl> ChildControls { get; }
        void AddControl(IDynControl control);
        void RemoveControl(IDynControl control);
    }

    public interface IAttributes
    {
        void SetAttribute(string key, string val);
    }
}
