/*
 * Small info windows kept by key. Add
 * shows one (title, text) without blocking; with a timeout of -1 it stays until Remove closes it
 * by the same key, with a positive timeout it closes itself after that many milliseconds. Adding
 * under a key that is shown replaces that window.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public static class FlyingInfoDialogManager
    {
        private static readonly Dictionary<string, Form> s_dialogs = new Dictionary<string, Form>();

        public static void Add(string key, string title, string text, int timeout, FormStartPosition startPosition)
        {
            Remove(key);
            var dialog = new Form
            {
                Text = title,
                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                StartPosition = startPosition,
                ShowInTaskbar = false,
                TopMost = true,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(20)
            };
            dialog.Controls.Add(new Label { Text = text, AutoSize = true, Location = new Point(20, 20) });
            s_dialogs[key] = dialog;
            if (timeout > 0)
            {
                var timer = new Timer { Interval = timeout };
                timer.Tick += (s, e) => { timer.Dispose(); Remove(key, dialog); };
                timer.Start();
            }
            dialog.Show();
        }

        public static void Remove(string key)
        {
            Form dialog;
            if (key != null && s_dialogs.TryGetValue(key, out dialog)) Remove(key, dialog);
        }

        private static void Remove(string key, Form dialog)
        {
            Form shown;
            if (s_dialogs.TryGetValue(key, out shown) && shown == dialog) s_dialogs.Remove(key);
            if (!dialog.IsDisposed)
            {
                dialog.Close();
                dialog.Dispose();
            }
        }
    }
}
