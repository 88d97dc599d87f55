/*
 * Contract for a set-box control that exposes its Item list and size, and can be invalidated or
 * updated.
 */
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex.SetBox;

namespace Britetec.VidosLite.ConfigManager.Resources.Controls
{
    public interface ISetBoxControl
    {
        List<Item> Data { get; }
        int Width { get; }
        int Height { get; }

        void Invalidate();

        void UpdateControl();
    }
}
