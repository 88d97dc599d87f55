/*
 * The part of a control that code
 * working with controls of several kinds needs: position, size, name, text, enabled state, text changes
 * and clicks.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces
{
    public interface IControl
    {
        event EventHandler TextChanged;
        event EventHandler Click;
        bool Enabled { get; set; }
        int Height { get; set; }
        int Left { get; set; }
        string Name { get; set; }
        string Text { get; set; }
        int Top { get; set; }
        int Width { get; set; }
    }
}
