/*
 * The output window of the log
 * (CmLog's LogDestinationType.OutputDialog) with one page per destination. Text appended while the
 * window is closed is kept (the last MaxChars characters of each destination) and shown when it
 * opens; ShowOutputDialog opens it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// The buffers are static and shared by all callers, while at most one window exists at a time,
    /// held in s_instance.
    /// </summary>
    public class OutputDialog : Form
    {
        public enum DestinationEn
        {
            Output,
            Onvif
        }

        /// <summary>
        /// This limit applies to each destination separately.
        /// </summary>
        private const int MaxChars = 1000000;
        /// <summary>
        /// Guarded by a lock on itself, because AppendText may be called from any thread.
        /// </summary>
        private static readonly Dictionary<DestinationEn, StringBuilder> s_buffers = new Dictionary<DestinationEn, StringBuilder>();
        private static OutputDialog s_instance;
        private readonly Dictionary<DestinationEn, TextBox> m_boxes = new Dictionary<DestinationEn, TextBox>();

        private OutputDialog()
        {
            Text = "Output";
            Width = 800;
            Height = 500;
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            foreach (DestinationEn d in Enum.GetValues(typeof(DestinationEn)))
            {
                TextBox box = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
                // The window's text box starts from a copy of what was buffered while it was
                // closed.
                lock (s_buffers)
                    box.Text = Buffer(d).ToString();
                TabPage page = new TabPage(d.ToString());
                page.Controls.Add(box);
                tabs.TabPages.Add(page);
                m_boxes[d] = box;
            }
            Controls.Add(tabs);
            // Clearing the field lets the next ShowOutputDialog build a new window.
            FormClosed += (s, e) => s_instance = null;
        }

        public static void ShowOutputDialog()
        {
            if (s_instance == null)
                s_instance = new OutputDialog();
            s_instance.Show();
            s_instance.BringToFront();
        }

        public static void AppendTextLine(string text, DestinationEn destination)
        {
            AppendText(text + Environment.NewLine, destination);
        }

        public static void AppendText(string text, DestinationEn destination)
        {
            lock (s_buffers)
            {
                StringBuilder sb = Buffer(destination);
                sb.Append(text);
                // Drops the oldest text: with 1,000,000 characters stored and 10 more appended,
                // the first 10 are removed.
                if (sb.Length > MaxChars)
                    sb.Remove(0, sb.Length - MaxChars);
            }
            // Copied to a local so that a close on the UI thread, which sets s_instance to null,
            // cannot change the value between the check and the call.
            OutputDialog dlg = s_instance;
            // BeginInvoke carries the append over to the window's UI thread. Without a created
            // handle, the text is only kept in the buffer.
            if (dlg != null && dlg.IsHandleCreated)
                dlg.BeginInvoke(new Action(() => { if (dlg.m_boxes.TryGetValue(destination, out TextBox box)) box.AppendText(text); }));
        }

        /// <summary>
        /// Creates each destination's buffer when it is first asked for. Callers hold the lock on
        /// s_buffers.
        /// </summary>
        private static StringBuilder Buffer(DestinationEn d)
        {
            StringBuilder sb;
            if (!s_buffers.TryGetValue(d, out sb))
                s_buffers[d] = sb = new StringBuilder();
            return sb;
        }
    }
}
