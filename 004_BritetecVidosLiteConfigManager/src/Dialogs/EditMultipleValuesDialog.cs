/*
 * CreateGenericAutoSizeDialog
 * shows a layout control in a modal dialog sized to it, under a caption, in front of the owner. A
 * click on the ok control closes it with OK, on the cancel control with Cancel. The content, and
 * the ok and cancel controls when they sit in no other control, are placed in the dialog and
 * handed back to their own parents afterwards, so the layout keeps them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class EditMultipleValuesDialog
    {
        public static DialogResult CreateGenericAutoSizeDialog(string caption, Control content, IDynControl ok, IDynControl cancel, Control owner)
        {
            using (var dialog = new Form())
            {
                dialog.Text = caption;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.AutoSize = true;
                dialog.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                dialog.BackColor = LayoutManagement.ColorScheme.DialogBackgroundColor;

                var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Location = Point.Empty };
                dialog.Controls.Add(panel);

                var parents = new System.Collections.Generic.List<(Control control, Control parent, int index)>();
                foreach (Control c in new[] { content, ok?.Control, cancel?.Control })
                {
                    if (c == null || (c != content && c.Parent != null))
                        continue;
                    parents.Add((c, c.Parent, c.Parent != null ? c.Parent.Controls.GetChildIndex(c) : -1));
                    panel.Controls.Add(c);
                }

                EventHandler onOk = (s, e) => { dialog.DialogResult = DialogResult.OK; };
                EventHandler onCancel = (s, e) => { dialog.DialogResult = DialogResult.Cancel; };
                if (ok?.Control != null) ok.Control.Click += onOk;
                if (cancel?.Control != null) cancel.Control.Click += onCancel;
                try
                {
                    return owner != null ? dialog.ShowDialog(owner.FindForm() ?? (IWin32Window)owner) : dialog.ShowDialog();
                }
                finally
                {
                    if (ok?.Control != null) ok.Control.Click -= onOk;
                    if (cancel?.Control != null) cancel.Control.Click -= onCancel;
                    foreach (var p in parents)
                    {
                        panel.Controls.Remove(p.control);
                        if (p.parent != null)
                        {
                            p.parent.Controls.Add(p.control);
                            p.parent.Controls.SetChildIndex(p.control, p.index);
                        }
                    }
                }
            }
        }
    }
}
