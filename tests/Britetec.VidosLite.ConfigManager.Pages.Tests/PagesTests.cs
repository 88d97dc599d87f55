/*
 * Builds a two-page layout in code (Identity and Network, each with one group of textboxes and an
 * index tab of three users) and drives it through a tab control whose values come from an
 * in-memory protocol manager. TestProtocolManager answers "test:" ids from the static Store and
 * refuses saves of ids containing "readonly". TestResourceView and TestView stand in for the
 * program's views, and TestView records each page save result in Saved. Setup seeds the Store,
 * wires the resource view, config view and tab control together and hands them the layout. Each
 * test then runs on the GUI thread via OnGui.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Xunit;

// the page tests build forms and share the program's static state (the GUI thread, the layouts' path)
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>Values of one test device; "bad:" ids are refused.</summary>
    public class TestProtocolManager : ProtocolManager
    {
        /// <summary>
        /// Static and shared by every test: Setup rewrites its seeded keys each time, but keys
        /// written by SaveValue stay for later tests.
        /// </summary>
        public static readonly Dictionary<string, string> Store = new Dictionary<string, string>();
        public TestProtocolManager(IResourceView rv) : base(rv) { }
        public override string Protocol => "test:";
        public override void LoadValue(string id, ValueOptions vo, IIoTarget t, IDynControl c = null)
        {
            string v;
            // Where GetIdIndex gives a non-negative index, it is appended to the id: index 2 turns
            // test:user into test:user#2, which Setup seeded with user2.
            int index = GetIdIndex(c);
            if (index >= 0) id += "#" + index;
            // A missing key answers with error -1 and "unknown <id>", the text
            // RefusedValuesShowErrorState looks for in the page's IoErrors.
            if (Store.TryGetValue(id, out v)) vo.SendResponse(v, id); else vo.SendError(-1, "unknown " + id);
        }
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget t, IDynControl c = null)
        {
            // Any id containing "readonly" is refused with -2 before anything is stored, so the
            // Store keeps its old value; the "ro" element uses test:readonly.
            if (id.Contains("readonly")) { vo.SendError(-2, "refused"); return; }
            // Other values are stored in their string form and acknowledged with a null value.
            Store[id] = Convert.ToString(val); vo.SendResponse(null, id);
        }
    }

    public class TestResourceView : IResourceView
    {
        public event SelectedTargetChangedEvent selectedTargetChanged;
        public event SelectedTargetChangedEvent selectionStarted;
        public Britetec.VidosLite.ConfigManager.Resources.CM_Resource Resource { get; set; }
        public IConfigView IConfigView { get; set; }
        public Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig CurrentISystemConfig { get; set; }
        public bool ActiveView { get; set; }
        public void Select(IIoTarget targets, string databaseID, bool force = false) { }
        public IEnumerable<IDevice> Devices => Targets.Devices;
        /// <summary>
        /// Forwards to the config view's tab control, so IConfigView must be set before a save.
        /// </summary>
        public void Save(bool nopAfterSave) { IConfigView.DynTabControl.SaveDeviceSettings(nopAfterSave); }
        public void SaveSettings() { }
        public void Reload() { }
        public IIoTarget Targets { get; set; } = new IoTarget();
        /// <summary>
        /// Null while no config view or tab control is set.
        /// </summary>
        public LogicDynTabPage SelectedPage => IConfigView?.DynTabControl?.SelectedPage;
        public void Shutdown() { }
        public bool ShutdownDone { get; set; }
        public ProtocolManagerCollection ProtocolManagerCollection { get; set; }
        public bool TreeUnplugged { set { } }
        public bool Protected { get; set; }
        public void Dispose() { }
    }

    public class TestView : IConfigView
    {
        public event Action<IConfigView, LogicDynTabPage, bool, string> pageValuesSaved;
        /// <summary>
        /// Gets one entry per SendPageValuesSaved call, so a test can check how many page saves
        /// were reported and whether each succeeded.
        /// </summary>
        public List<bool> Saved = new List<bool>();
        public IDynTabControl DynTabControl { get; set; }
        public LogicDynTabPage SelectedPage => DynTabControl?.SelectedPage;
        public void SendPageValuesSaved(LogicDynTabPage p, bool ok, string m) { Saved.Add(ok); pageValuesSaved?.Invoke(this, p, ok, m); }
        public void SaveButtonEnabled(bool e) { }
        public bool ActiveView { get; set; }
        public DevSysMonitorControl DevSysMonitorControl => null;
        public void Shutdown() { }
        public void Clear() { }
        public bool CheckChangedValues() => false;
        public void SetInfoMessage(Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.InfoMessageItem im) { }
        public void SetWebApp(IDictionary<string, string> a) { }
        public void InitDynLayout() { }
        /// <summary>
        /// Reports every navigation request as failed; tests pick pages through the tab control
        /// instead.
        /// </summary>
        public bool TryNavigateToPage(string c) => false;
        public void ReloadValues() { }
        public void OnFreeze(bool on) { }
    }

    public class PagesTests
    {
        /// <summary>
        /// Both pages get the same content and differ only in their CIDs, so "/Network/g/name"
        /// reads the same test:name as "/Identity/g/name".
        /// </summary>
        static ConfigXml Layout()
        {
            var cfg = new ConfigXml();
            foreach (var pid in new[] { "Identity", "Network" })
            {
                var page = new ConfigXmlPage(cfg) { ID = pid, Name = pid, AbsoluteCID = "/" + pid, PageGroup = "General" };
                var g = new ConfigXmlGroup { ID = "g", CID = "g", Label = "Identity", AbsoluteCID = "/" + pid + "/g", Page = page };
                // Adds an element to the current group g; kv holds attribute names and values in
                // turn, so ("visibleif", "0") sets visibleif to 0.
                void El(string cid, string control, string id, params string[] kv)
                {
                    var e = new ConfigXmlElement { ID = id, CID = cid, Label = cid, AbsoluteCID = g.AbsoluteCID + "/" + cid, Parent = g };
                    e.Attributes["control"] = control; e.Attributes["id"] = id;
                    for (int i = 0; i < kv.Length; i += 2) e.Attributes[kv[i]] = kv[i + 1];
                    g.ConfigXmlChildNodes.Add(e);
                }
                El("name", "textbox", "test:name");
                // test:missing is never put in the Store, so loading this control fails.
                El("refused", "textbox", "test:missing");
                // A second control on test:name, hidden by visibleif "0".
                El("hidden", "textbox", "test:name", "visibleif", "0");
                El("ro", "textbox", "test:readonly");
                // The valuemap names indexes 1 to 3, one tab each, matching the three user keys
                // Setup seeds.
                El("users", "indextab", "", "valuemap", "1=User 1|2=User 2|3=User 3");
                // This element sits under the index tab rather than the group: its Parent is the
                // tab element just added, and its AbsoluteCID lies below /users.
                var user = new ConfigXmlElement { ID = "test:user", CID = "user", Label = "user", AbsoluteCID = g.AbsoluteCID + "/users/user" };
                user.Attributes["control"] = "textbox"; user.Attributes["id"] = "test:user";
                user.Parent = g.ConfigXmlChildNodes.Last();
                g.ConfigXmlChildNodes.Last().ConfigXmlChildNodes.Add(user);
                page.ConfigXmlGroups.Add(g);
                cfg.ConfigXmlPages.Add(page);
                cfg.ConfigXmlPageGroups.Add("General");
            }
            return cfg;
        }

        /// <summary>
        /// make lets a test choose the tab control type, and a LogicDynTabControl is made without
        /// it. The Store is seeded and the view is given its tab control before SetConfigXml builds
        /// anything.
        /// </summary>
        internal static (TestResourceView rv, TestView view, LogicDynTabControl tc) Setup(Func<TestResourceView, TestView, LogicDynTabControl> make = null)
        {
            TestProtocolManager.Store["test:name"] = "Cam1";
            TestProtocolManager.Store["test:readonly"] = "x";
            for (int i = 1; i <= 3; i++) TestProtocolManager.Store["test:user#" + i] = "user" + i;
            var rv = new TestResourceView();
            rv.ProtocolManagerCollection = new ProtocolManagerCollection(rv);
            var view = new TestView();
            rv.IConfigView = view;
            var tc = make != null ? make(rv, view) : new LogicDynTabControl(rv, view);
            view.DynTabControl = tc;
            tc.SetConfigXml(Layout());
            return (rv, view, tc);
        }

        /// <summary>
        /// Runs the test on the program's GUI thread, where the program builds its pages (Mono's X11 driver can wait
        /// forever for a window made on another thread while the GUI thread runs its message loop).
        /// </summary>
        static void OnGui(Action test)
        {
            // Ensure is called before the synchronizing object is read and cast to a Control for
            // Invoke.
            Britetec.VidosLite.ConfigManager.Devices.Tests.ProgramHost.Ensure();
            ((Control)Britetec.VidosLite.ConfigManager.Settings.Settings.GuiThreadSynchronizingObject).Invoke(test);
        }

        [Fact]
        public void VisibleIfFalseHidesControl() => OnGui(() =>
        {
            var (rv, view, tc) = Setup();
            // The tests then address /Identity controls, so the page this selects is the Identity
            // one.
            tc.CreateActivateLastSelectedTabPage();
            Assert.False(tc.SelectedPage.GetControlByCID("/Identity/g/hidden").Visible);
            Assert.True(tc.SelectedPage.GetControlByCID("/Identity/g/name").Visible);
        });

        [Fact]
        public void RefusedValuesShowErrorState() => OnGui(() =>
        {
            var (rv, view, tc) = Setup();
            tc.CreateActivateLastSelectedTabPage();
            var page = tc.SelectedPage;
            var refused = page.GetControlByCID("/Identity/g/refused");
            Assert.True(refused.ReadWriteError);
            Assert.Equal(Britetec.VidosLite.ConfigManager.Design.GalvoBex.ControlStatus.Error, refused.Status.Category);
            Assert.Contains("unknown test:missing", page.IoErrors);
            var ro = page.GetControlByCID("/Identity/g/ro");
            ((TextBox)ro.Control).Text = "y";
            // Saving the edited ro control is refused with -2: the control keeps a read/write
            // error and the view records one failed save.
            page.SaveValues();
            Assert.True(ro.ReadWriteError);
            Assert.Equal(new[] { false }, view.Saved);
        });

        [Fact]
        public void IndexTabShowsOneTabPerIndex() => OnGui(() =>
        {
            var (rv, view, tc) = Setup();
            tc.CreateActivateLastSelectedTabPage();
            var tabs = (DynIndexTab)tc.SelectedPage.GetControlByCID("/Identity/g/users");
            Assert.Equal(3, tabs.DControl.Tabs.TabPages.Count);
            var user = tc.SelectedPage.GetControlByCID("/Identity/g/users/user");
            Assert.Equal("user1", user.ValueString);
            // The tab strip has its window before its selected index is changed.
            Assert.NotEqual(System.IntPtr.Zero, tabs.DControl.Tabs.Handle);
            // SelectedIndex is zero-based and the valuemap starts at 1, so the second tab gives
            // IdIndex 2 and the user control then reads test:user#2, "user2".
            tabs.DControl.SelectedIndex = 1;
            Assert.Equal(2, tabs.IdIndex);
            Assert.Equal("user2", user.ValueString);
        });

        [Fact]
        public void FormsTabControlShowsOneTabPerPage() => OnGui(() =>
        {
            // the page is built on the program's GUI thread, as DeviceManager.SynchronizingObject asks
            var (rv, view, tc) = Setup((r, v) => new FormsDynTabControl(r, v));
            var ftc = (FormsDynTabControl)tc;
            ftc.CreateActivateLastSelectedTabPage();
            // One Forms tab per layout page.
            Assert.Equal(2, ftc.FormsControl.TabPages.Count);
            ftc.FormsControl.SelectedIndex = 1;
            Assert.Equal("/Network", tc.SelectedPageAbsoluteCID);
            // Network's name control reads test:name too, so it shows Cam1.
            Assert.Equal("Cam1", tc.SelectedPage.GetControlByCID("/Network/g/name").ValueString);
        });
    }
}
