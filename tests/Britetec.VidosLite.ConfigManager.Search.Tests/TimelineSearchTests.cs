using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Search.Tests.MainWindow;

namespace Britetec.VidosLite.ConfigManager.Search.Tests
{
    /// <summary>The timeline of the Video page (shipped layout Video.xml) and its search of the camera's recordings.</summary>
    public class TimelineSearchTests : IClassFixture<StandIns>
    {
        private readonly StandIns m_standIns;

        public TimelineSearchTests(StandIns standIns)
        {
            m_standIns = standIns;
        }

        private static System.Collections.Generic.IEnumerable<Control> Controls(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));

        private static void Click(VideoButtons buttons, VideoButtons.Buttons button)
        {
            var all = (IDictionary)typeof(VideoButtons).GetField("m_buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(buttons);
            // a greyed button takes no click
            Assert.True(((Control)all[button]).Enabled, button + " greyed");
            // as a click does (the main window of the tests is not shown, so PerformClick would not click)
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(all[button], new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The timeline button of the camera's video shows the track of its recording 1; the search button opens the
        /// search, which lists the recordings of the track on the day asked that hold recorded video.
        /// </summary>
        [Fact]
        public void TimelineSearchListsTheCamerasRecordings()
        {
            // the program shows video where the machine has the media playback feature (under Mono: the per-user registry)
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\MediaPlayer\Setup").Dispose();
            IDevice device = SelectDevice(m_standIns.RcpPort1);
            // the device pages are laid out in the window's handles, which showing the window would create
            Gui.Invoke((Action)(() => ((IFormsConfigView)Resource.DeviceResourceView.IConfigView).FormsControl.Parent.Handle.ToString()));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => Resource.DeviceResourceView.SelectedPage != null)));
            Gui.Invoke((Action)(() =>
            {
                GlobalState.Instance.MainViewConfig.SelectedConfigView.TryNavigateToPage("/Video");
                // the page's handle, which showing the window would create: the live video hands its replies to it
                ((Control)Resource.DeviceResourceView.SelectedPage.Sync).Handle.ToString();
            }));
            DynSnapshotViewControl view = null;
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                view = (Resource.DeviceResourceView.SelectedPage?.GetControlByCID("/Video/Camera/View") as FormsDynSnapshotView)?.DControl;
                return view?.Controls.OfType<VideoButtons>().Any() == true;
            })));
            // the group lays its row out from the view's width, and the view takes the page's width beside its label
            Assert.True(OnGui(() => view.LiveVideo.Control.Width) > 1);
            VideoButtons buttons = OnGui(() => view.Controls.OfType<VideoButtons>().Single());
            // the live video's analytics configuration in, as the timeline button waits for
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => view.LiveVideo.Vca.ConnectionState == PhotonFlowLib.VcaConfigStateEnum.configSet)));
            Gui.Invoke((Action)(() => Click(buttons, VideoButtons.Buttons.TimeLine)));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => view.TimeLineControl.Timeline.Lines.Count) == 1));

            Gui.Invoke((Action)(() => Click(buttons, VideoButtons.Buttons.Search)));
            SearchTimelineDialog search = OnGui(() => Application.OpenForms.OfType<SearchTimelineDialog>().Single());
            ListBox results = OnGui(() =>
            {
                var pickers = search.Controls[0].Controls.OfType<DateTimePicker>().ToList();
                pickers[0].Value = new DateTime(2026, 1, 9);
                pickers[1].Value = new DateTime(2026, 1, 9);
                pickers[2].Value = new DateTime(2026, 1, 11);
                pickers[3].Value = new DateTime(2026, 1, 11, 23, 59, 59);
                search.Controls[0].Controls.OfType<ComboBox>().Single().SelectedIndex = 2; // "Video recorded"
                search.Controls[0].Controls.OfType<Design.GalvoBex.Button>().Single().PerformClick();
                return search.Controls[0].Controls.OfType<ListBox>().Single();
            });
            string Local(int hour, int minute) => new DateTime(2026, 1, 10, hour, minute, 0, DateTimeKind.Utc).ToLocalTime().ToString(CultureInfo.CurrentCulture.DateTimeFormat);
            string[] expected = { Local(8, 0) + " - " + Local(9, 0), Local(12, 0) + " - " + Local(12, 5), Local(15, 30) + " - " + Local(15, 31) };
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => results.Items.Cast<object>().Select(i => i.ToString()).SequenceEqual(expected))));
            // a chosen result moves the timeline there, and its position label reads the picture's time
            Gui.Invoke((Action)(() =>
            {
                results.SelectedIndex = 2;
                typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(results, new object[] { EventArgs.Empty });
            }));
            string position = new DateTime(2026, 1, 10, 15, 30, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => Controls(view.TimeLineControl).OfType<Label>().Any(l => l.Text == position))),
                OnGui(() => string.Join("|", Controls(view.TimeLineControl).OfType<Label>().Select(l => l.Text))));
            Gui.Invoke((Action)(() => search.Close()));
            // the timeline's playback connected, its analytics configuration in
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => view.LiveVideo.Vca.ConnectionState == PhotonFlowLib.VcaConfigStateEnum.configSet)));
            Gui.Invoke((Action)(() => Click(buttons, VideoButtons.Buttons.TimeLine)));
            DeviceManager.Remove(device);
        }

        /// <summary>
        /// After the Devices tab reloads its selected devices (as its "Log in..." does), the Video page shows the camera's
        /// video with its buttons.
        /// </summary>
        [Fact]
        public void VideoPageShowsTheVideoAfterTheDevicesTabReloads()
        {
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\MediaPlayer\Setup").Dispose();
            IDevice device = SelectDevice(m_standIns.RcpPort1);
            bool reloaded = false;
            Gui.Invoke((Action)(() =>
            {
                ((IFormsConfigView)Resource.DeviceResourceView.IConfigView).FormsControl.Parent.Handle.ToString();
                // the device's row in the tree, selected
                ((NSTreeListView)Resource.DeviceResourceView.Tree).GetDevicesFromDeviceManager();
                Resource.DeviceResourceView.ShowSettings(device);
                Resource.DeviceResourceView.selectedTargetChanged += t => reloaded = true;
                Resource.DeviceResourceView.Reload();
            }));
            Assert.True(ProgramHost.WaitFor(() => reloaded && OnGui(() => Resource.DeviceResourceView.SelectedPage != null)));
            Gui.Invoke((Action)(() =>
            {
                GlobalState.Instance.MainViewConfig.SelectedConfigView.TryNavigateToPage("/Video");
                ((Control)Resource.DeviceResourceView.SelectedPage.Sync).Handle.ToString();
            }));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                var view = (Resource.DeviceResourceView.SelectedPage?.GetControlByCID("/Video/Camera/View") as FormsDynSnapshotView)?.DControl;
                return view?.LiveVideo != null && view.Controls.OfType<VideoButtons>().Any();
            })));
            DeviceManager.Remove(device);
        }
    }
}
