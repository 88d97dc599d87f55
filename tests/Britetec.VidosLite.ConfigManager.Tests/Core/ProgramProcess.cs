/*
 * Starts the program with mono in a separate process whose HOME and XDG folders point into a
 * temporary tree, seeded with an AppConfig.xml that turns the network scans off, and drives it
 * through Xlib on the current X display. The constructor snapshots matching windows, starts the
 * process, then waits up to two minutes each for a new viewable main window and for the web host
 * port to accept a connection. CloseWindow and the static Type send synthetic X events; Dispose
 * kills a process still running and closes the instance's display connection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    /// <summary>
    /// The program started as its user starts it, in its own process on this X display (run under xvfb-run), with its
    /// per-user folders in a fresh temporary tree whose settings switch off the scans that leave the machine; its main
    /// window is found on the display (the shown top-level window of its title that was not there before), and the start
    /// is over when the web host, which the window starts last, answers on its port.
    /// </summary>
    public sealed class ProgramProcess : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "cmprogram_" + Guid.NewGuid().ToString("N"));
        public readonly Process Process;
        /// <summary>
        /// Display connection owned by this instance, used to find the main window and by
        /// CloseWindow, and closed in Dispose.
        /// </summary>
        private readonly IntPtr m_display = XOpenDisplay(null);
        /// <summary>
        /// Stays IntPtr.Zero if no new window appeared before the process exited or the wait ran
        /// out.
        /// </summary>
        public readonly IntPtr Window;

        public ProgramProcess(params string[] args) : this(string.Empty, args)
        {
        }

        /// <summary>The program with further settings in its AppConfig.xml (XML elements under config).</summary>
        public ProgramProcess(string settings, string[] args)
        {
            string conf = Path.Combine(Root, "appdata", "ConfigManager", "conf");
            Directory.CreateDirectory(conf);
            // The caller's settings are appended after ConfigManager inside config, so they must
            // be complete elements such as <logging>...</logging>.
            File.WriteAllText(Path.Combine(conf, "AppConfig.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><config><ConfigManager>"
                + "<NetworkScan><RcppNsEnabled>false</RcppNsEnabled><ONVIFNsEnabled>false</ONVIFNsEnabled><DivarAN3k5kNsEnabled>false</DivarAN3k5kNsEnabled><ESeriesNsEnabled>false</ESeriesNsEnabled><VsdkNsEnabled>false</VsdkNsEnabled><RcpRelayHost>127.0.0.1</RcpRelayHost></NetworkScan></ConfigManager>" + settings + "</config>");
            // Windows of the same title that already exist, for example from another running
            // instance, are excluded from the search below.
            IntPtr[] before = MainWindows();
            // Binding port 0 lets the system pick a free port; the listener is stopped again so
            // the program can bind that port as its web host.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The fixed options come before the caller's, which are joined with single spaces and
            // not quoted, so an argument must not contain spaces.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Britetec.VidosLite.ConfigManager.exe") + "\" --dontCheckConcurrentApp --webapps-host-tls false --webapps-host-server-port " + port + " " + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = Root,
            };
            start.EnvironmentVariables["HOME"] = Root;
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Root, "appdata");
            start.EnvironmentVariables["XDG_DOCUMENTS_DIR"] = Path.Combine(Root, "documents");
            Process = Process.Start(start);
            // Up to 1200 polls of 100 ms, two minutes, ending early when the process exits.
            for (int i = 0; i < 1200 && Window == IntPtr.Zero && !Process.HasExited; i++)
            {
                Thread.Sleep(100);
                Window = MainWindows().Except(before).FirstOrDefault();
            }
            for (int i = 0; i < 1200 && !Process.HasExited && !Answers(port); i++)
                Thread.Sleep(100);
        }

        /// <summary>What the window manager's close box sends: WM_DELETE_WINDOW.</summary>
        public void CloseWindow()
        {
            var message = new XClientMessageEvent
            {
                type = 33, // ClientMessage
                window = Window,
                message_type = XInternAtom(m_display, "WM_PROTOCOLS", false),
                format = 32,
                data0 = XInternAtom(m_display, "WM_DELETE_WINDOW", false),
            };
            // With an event mask of zero the X server delivers the message to the client that
            // created the window, here the program.
            XSendEvent(m_display, Window, false, IntPtr.Zero, ref message);
            XFlush(m_display);
        }

        /// <summary>Types keys (X key names, e.g. Tab, Return) into the program's window of this title once one is shown, within
        /// a minute, as the keyboard does into its focused control; false when none was shown.</summary>
        public static bool Type(string title, params string[] keys)
        {
            // Opens a connection of its own so the static method can run on another thread, as the
            // tests do with Task.Run, apart from any instance's connection.
            IntPtr display = XOpenDisplay(null);
            try
            {
                IntPtr window = IntPtr.Zero;
                // The window is assigned inside the condition, so the loop ends as soon as the
                // first matching window shows.
                for (int i = 0; i < 600 && (window = Windows(display, title).FirstOrDefault()) == IntPtr.Zero; i++)
                    Thread.Sleep(100);
                if (window == IntPtr.Zero)
                    return false;
                foreach (string key in keys)
                {
                    // The key name becomes a keysym and then a keycode of this display's keyboard
                    // map; the same event is sent as a press and then as a release.
                    var press = new XKeyEvent { type = 2 /* KeyPress */, window = window, root = XDefaultRootWindow(display), same_screen = true, keycode = XKeysymToKeycode(display, XStringToKeysym(key)) };
                    XSendEvent(display, window, true, (IntPtr)1 /* KeyPressMask */, ref press);
                    press.type = 3; // KeyRelease
                    XSendEvent(display, window, true, (IntPtr)2 /* KeyReleaseMask */, ref press);
                    XFlush(display);
                    // The pause lets the program act on each key, such as moving focus with Tab,
                    // before the next one arrives.
                    Thread.Sleep(500);
                }
                return true;
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        public void Dispose()
        {
            if (!Process.HasExited)
                Process.Kill();
            XCloseDisplay(m_display);
        }

        /// <summary>
        /// The web host counts as up once a TCP connection to it succeeds; a refused connection
        /// gives false.
        /// </summary>
        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private IntPtr[] MainWindows()
        {
            return Windows(m_display, "Configuration Manager");
        }

        private static IntPtr[] Windows(IntPtr display, string title)
        {
            // Lists the root window's direct children, the top-level windows; the title and
            // visibility checks follow in the filter.
            XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
            var windows = new IntPtr[count];
            if (count > 0)
                Marshal.Copy(children, windows, 0, count);
            // A window counts when it has a name starting with the title and is mapped and
            // viewable; an unnamed window fails the first check and is skipped.
            return windows.Where(w => XFetchName(display, w, out IntPtr name) != 0 && Marshal.PtrToStringAnsi(name).StartsWith(title)
                && XGetWindowAttributes(display, w, out XWindowAttributes attributes) != 0 && attributes.map_state == 2 /* IsViewable */).ToArray();
        }

        /// <summary>
        /// Field order and sizes must follow Xlib's C struct on a 64-bit system: C long and pointer
        /// fields are IntPtr, C int fields are int.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct XWindowAttributes
        {
            public int x, y, width, height, border_width, depth;
            public IntPtr visual, root;
            public int c_class, bit_gravity, win_gravity, backing_store;
            public IntPtr backing_planes, backing_pixel;
            public int save_under;
            public IntPtr colormap;
            public int map_installed, map_state;
            public IntPtr all_event_masks, your_event_mask, do_not_propagate_mask;
            public int override_redirect;
            public IntPtr screen;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XClientMessageEvent
        {
            public int type;
            public IntPtr serial;
            public bool send_event;
            public IntPtr display;
            public IntPtr window;
            public IntPtr message_type;
            public int format;
            public IntPtr data0, data1, data2, data3, data4;
            /// <summary>
            /// With this padding the struct is 192 bytes, the size of an XEvent, so Xlib reads no
            /// memory past it.
            /// </summary>
            public IntPtr pad0, pad1, pad2, pad3, pad4, pad5, pad6, pad7, pad8, pad9, pad10, pad11;
        }

        [StructLayout(LayoutKind.Sequential, Size = 192)] // an XEvent's size
        private struct XKeyEvent
        {
            public int type;
            public IntPtr serial;
            public bool send_event;
            public IntPtr display, window, root, subwindow, time;
            public int x, y, x_root, y_root;
            public uint state, keycode;
            public bool same_screen;
        }

        [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
        [DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
        [DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
        [DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
        [DllImport("libX11.so.6")] private static extern int XGetWindowAttributes(IntPtr display, IntPtr window, out XWindowAttributes attributes);
        [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XClientMessageEvent message);
        [DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
        [DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref XKeyEvent message);
        [DllImport("libX11.so.6")] private static extern IntPtr XStringToKeysym(string name);
        /// <summary>
        /// Xlib's KeyCode is an unsigned char, hence byte; Type widens it into the event's keycode
        /// field.
        /// </summary>
        [DllImport("libX11.so.6")] private static extern byte XKeysymToKeycode(IntPtr display, IntPtr keysym);
    }
}
