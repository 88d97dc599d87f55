// Stand-in for Microsoft.Web.WebView2.WinForms.WebView2 (a browser control, which is not rebuilt): initialisation
// completes and raises CoreWebView2InitializationCompleted, navigation is recorded, and the control shows the page
// address, and for a page the browser object fetched its status and title, in place of the page; nothing is rendered.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace Microsoft.Web.WebView2.WinForms
{
    public class WebView2 : Control
    {
        private Uri m_source;
        private Task m_initTask;

        public WebView2()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint, true);
            BackColor = SystemColors.Window;
        }

        /// <summary>The browser object; null until EnsureCoreWebView2Async has run.</summary>
        public CoreWebView2 CoreWebView2 { get; private set; }

        public event EventHandler<CoreWebView2InitializationCompletedEventArgs> CoreWebView2InitializationCompleted;

        /// <summary>Address shown; setting it navigates (and first initialises the browser object when needed).</summary>
        public Uri Source
        {
            get { return m_source; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                m_source = value;
                if (CoreWebView2 != null)
                    CoreWebView2.Navigate(value.ToString());
                else
                    _ = EnsureCoreWebView2Async();
                Invalidate();
            }
        }

        public Task EnsureCoreWebView2Async(CoreWebView2Environment environment = null)
        {
            if (m_initTask == null)
                m_initTask = Initialize(environment);
            return m_initTask;
        }

        private async Task Initialize(CoreWebView2Environment environment)
        {
            // as the browser process does, the start completes later (on the caller's context), never inside the call
            await Task.Yield();
            if (environment == null)
                environment = await CoreWebView2Environment.CreateAsync();
            CoreWebView2 view = new CoreWebView2(environment);
            view.SourceChanged += (s, e) =>
            {
                m_source = new Uri(view.Source);
                Invalidate();
            };
            CoreWebView2 = view;
            CoreWebView2InitializationCompleted?.Invoke(this, new CoreWebView2InitializationCompletedEventArgs());
            if (m_source != null)
                view.Navigate(m_source.ToString());
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            string text = "Web page (not shown: no browser engine here)" + Environment.NewLine + (m_source?.ToString() ?? string.Empty);
            if (!string.IsNullOrEmpty(CoreWebView2?.Status))
                text += Environment.NewLine + CoreWebView2.Status + ": " + CoreWebView2.DocumentTitle;
            TextRenderer.DrawText(e.Graphics, text, Font, ClientRectangle, SystemColors.GrayText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        }
    }
}
