/*
 * Concrete buttons for the layout system: DynButton wraps a Forms StandardButton and WebDynButton
 * wraps an empty web control. Each one supplies the CreateDynControl factory that the base class
 * registers. DynButton hooks the key and click events in its constructor and adds image,
 * background, flat-style and width attributes. It passes clicks to OnClick only while the button
 * is enabled and not read-only. DynImageButtonControl is an image button that meets the IControl
 * interface by forwarding its members to the inherited ones.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Web;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Adds nothing to the web control; it serves as the type argument that the base class creates
    /// through the new() constraint.
    /// </summary>
    public class WebDynButtonControl : Controls.Web.Control
    {
    }

    public class WebDynButton : DynButtonBase<WebDynButtonControl>
    {
        /// <summary>
        /// The attributes argument is not read; attributes are applied through SetAttribute.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new WebDynButton();
        }

    }
    public class DynImageButtonControl : Britetec.Forms.ImageButton, Controls.Forms.Interfaces.IControl
    { 
        public DynImageButtonControl() {
            BackColor = ColorScheme.GroupBoxBackColor;
            MinimumSize = new Size(WinUtil.REM_2, WinUtil.REM_2);
        }
        /// <summary>
        /// These explicit interface members forward to the inherited WinForms members, so handlers
        /// added through IControl receive the button's own events.
        /// </summary>
        event EventHandler Controls.Forms.Interfaces.IControl.TextChanged
        {
            add { TextChanged += value; }
            remove { TextChanged -= value; }
        }

        event EventHandler Controls.Forms.Interfaces.IControl.Click
        {
            add { Click += value; }
            remove { Click -= value; }
        }

        bool Controls.Forms.Interfaces.IControl.Enabled { get => Enabled; set => Enabled = value; }

        int Controls.Forms.Interfaces.IControl.Height { get => Height; set => Height = value; }

        int Controls.Forms.Interfaces.IControl.Left { get => Left; set => Left = value; }

        string Controls.Forms.Interfaces.IControl.Name { get => Name; set => Name = value; }

        int Controls.Forms.Interfaces.IControl.Top { get => Top; set => Top = value; }

        int Controls.Forms.Interfaces.IControl.Width { get => Width; set => Width = value; }
    }

    public class DynButton : DynButtonBase<StandardButton>
    {
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynButton();
        }

        public DynButton()
        {
            // The key and click handlers are hooked once, when the button is constructed.
            DControl.KeyDown += This_KeyDown;
            DControl.Click += button_Click;
            DControl.AdjustSize = true;
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "ButtonBackgroundImage":
                    {
                        // If the appearance cannot supply the image, the current background stays
                        // unchanged.
                        Image image = VdnAppearance.Appearance.GetImage(val);
                        if (image != null)
                        {
                            DControl.BackgroundImage = image;
                            break;
                        }
                        break;
                    }
                case "image":
                        Image image1 = null;
                        // A value containing a dot is treated as an appearance image file; any
                        // other value is an icon name, and a failed icon lookup leaves no image.
                        if (val.Contains("."))
                        {
                            image1 = VdnAppearance.Appearance.GetImage(val);
                        }
                        else
                        {
                            try
                            {
                                image1 = IconManager.GetImage(val);
                            }
                            catch
                            {
                            }
                        }

                        // The image sits on the left and the text on the right, both over the same
                        // area.
                        if (image1 != null)
                        {
                            DControl.Image = image1;
                            DControl.ImageAlign = ContentAlignment.MiddleLeft;
                            DControl.TextImageRelation = TextImageRelation.Overlay;
                            DControl.TextAlign = ContentAlignment.MiddleRight;
                        }
                    break;

                case "FlatStyle":
                    FlatStyle flatStyle = FlatStyle.Standard;
                    // Only a valid FlatStyle name or number changes the style; e.g. "Flat"
                    // applies, while "thin" is ignored.
                    if (Enum.TryParse(val, out flatStyle))
                    {
                        DControl.FlatStyle = flatStyle;
                    }
                    break;

                case "width":
                    int dchs = DynLayoutTools.ToInt(val);
                    // Only positive widths set DefaultChars; 0 or a negative value keeps the
                    // current one.
                    if (dchs > 0)
                    {
                        DControl.DefaultChars = dchs;
                    }
                    break;
            }
        }

        private void button_Click(object sender, EventArgs e)
        {
            // Clicks on a disabled or read-only button do nothing.
            if (DControl.Enabled && !DControl.ReadOnly)
            {
                OnClick();
            }
        }
    }
}
