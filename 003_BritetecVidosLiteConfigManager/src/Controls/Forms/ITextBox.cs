/*
 * Extends IControl with text box settings: minimum and maximum length, word wrap, read-only mode,
 * a password character and a Trim flag.
 */
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.Forms
{
    public interface ITextBox : IControl
    {
        int MinLength { get; set; }
        int MaxLength { get; set; }
        bool WordWrap { get; set; }
        bool ReadOnly { get; set; }
        char PasswordChar { get; set; }
        bool Trim { get; set; }
    }
}
