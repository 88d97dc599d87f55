using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;
using static Britetec.VidosLite.ConfigManager.Pages.Tests.DevicePages;

namespace Britetec.VidosLite.ConfigManager.Recording.Tests
{
    /// <summary>The recording scheduler of the page /RecordingSchedule (conf/DeviceConfig/Recording.xml) on the camera3 stand-in.</summary>
    [Collection(RecordingStandIn.Collection)]
    public class RecordingScheduleTests : IClassFixture<RecordingStandIn>
    {
        private static Control Gui => (Control)Settings.Settings.GuiThreadSynchronizingObject;

        private readonly RecordingStandIn m_standIn;

        public RecordingScheduleTests(RecordingStandIn standIn)
        {
            m_standIn = standIn;
        }

        private static T OnGui<T>(Func<T> get) => (T)Gui.Invoke(get);

        private static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>As a click does (the test window is not shown, so PerformClick would not click).</summary>
        private static void Click(Control button) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(button, new object[] { EventArgs.Empty });

        /// <summary>The device pages at the recording schedule, with its weekday and holiday sheets once the device's schedule is in.</summary>
        private static (DevicesView, TabPageRecScheduler, TabPageRecScheduler) OpenSchedule(int port, out RcppDevice device)
        {
            var view = Open(port, "Camera Three", out device);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/RecordingSchedule")));
            TabPageRecScheduler[] sheets = null;
            // the device's recording profiles are named once its schedule values are in
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                sheets = (view.SelectedPage?.GetControlByCID("/RecordingSchedule/Schedule/Scheduler")?.Control is FormsRecordingScheduler scheduler)
                    ? All(scheduler).OfType<TabPageRecScheduler>().ToArray() : null;
                return sheets?[0].ProfileList.RecordingProfileNames.ContainsValue("Day") == true;
            })));
            return (view, sheets.Single(s => s.SheetMode == SheetModeEnum.Weekdays), sheets.Single(s => s.SheetMode == SheetModeEnum.Holidays));
        }

        private static bool Save(DevicesView view)
        {
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            Gui.Invoke((Action)(() => view.Save(false)));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            return saved.Value;
        }

        /// <summary>The value as the device answers a fresh read.</summary>
        private static byte[] Read(IDevice device, OpCode opCode, ushort num)
        {
            object value = null;
            bool answered = false;
            device.ReadDeviceValue(opCode, num, new ValueOptions((id, val, vo) => { value = val; answered = true; }));
            Assert.True(ProgramHost.WaitFor(() => answered));
            return (byte[])value;
        }

        /// <summary>The weekday sheet's reset (work days: night, day 08:00-18:00, night; weekend) is written to the device.</summary>
        [Fact]
        public void ChangedWeekScheduleIsSavedToTheDevice()
        {
            var (view, weekdays, _) = OpenSchedule(m_standIn.RcpPort, out RcppDevice device);
            Gui.Invoke((Action)(() => Click(All(weekdays).Single(c => c.Name == "m_buttonSelectAll"))));
            Assert.True(Save(view));

            var week = new HDRecordSchedule(Read(device, (OpCode)0x0A0B0C30, 1));
            byte[] monday = week.Schedule[1].GetOneByteRepresentation(), sunday = week.Schedule[0].GetOneByteRepresentation();
            Assert.Equal(new byte[] { 2, 1, 1, 2 }, new[] { monday[0], monday[32], monday[71], monday[72] });
            Assert.All(sunday, profile => Assert.Equal(3, profile));
            // the secondary schedule, which the scheduler shows only when both agree
            Assert.Equal(week.Get(), Read(device, (OpCode)0x0A490C30, 1));
            Close(view, device);
        }

        /// <summary>
        /// The holiday sheet's iCalendar import (a file:// URL) adds the events as holidays, which are written to the
        /// device's holiday table; a two-day holiday (ending at midnight) stays two days.
        /// </summary>
        [Fact]
        public void ImportedICalendarHolidayIsSavedToTheDevice()
        {
            DateTime day = DateTime.Today.AddDays(10);
            string file = Path.Combine(Path.GetTempPath(), "holidays_" + Guid.NewGuid().ToString("N") + ".ics");
            File.WriteAllText(file, "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//test//EN\r\nBEGIN:VEVENT\r\nUID:1@test\r\n"
                + $"DTSTART;VALUE=DATE:{day:yyyyMMdd}\r\nDTEND;VALUE=DATE:{day.AddDays(2):yyyyMMdd}\r\nSUMMARY:Founders Day\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n");
            var (view, _, holidays) = OpenSchedule(m_standIn.RcpPort, out RcppDevice device);
            bool imported = false;
            Gui.BeginInvoke((Action)(() => { Click(All(holidays).Single(c => c.Name == "m_buttonClear")); imported = true; }));

            CalImportForm form = null;
            Assert.True(ProgramHost.WaitFor(() => (form = OnGui(() => Application.OpenForms.OfType<CalImportForm>().FirstOrDefault())) != null));
            Gui.Invoke((Action)(() =>
            {
                All(form).OfType<ComboBox>().Single(c => c.Name == "m_importSource").SelectedIndex = 2;
                All(form).Single(c => c.Name == "m_url").Text = new Uri(file).AbsoluteUri;
                All(form).Single(c => c.Name == "m_import").Enabled = true;
            }));
            Gui.Invoke((Action)((Button)OnGui(() => All(form).Single(c => c.Name == "m_import"))).PerformClick);
            Button finish = OnGui(() => (Button)All(form).Single(c => c.Name == "m_cancel"));
            Assert.True(ProgramHost.WaitFor(() => OnGui(() => finish.DialogResult == DialogResult.OK)), OnGui(() => All(form).Single(c => c.Name == "m_status").Text));
            Gui.Invoke((Action)finish.PerformClick);
            Assert.True(ProgramHost.WaitFor(() => imported));
            Assert.True(Save(view));

            var holiday = new HDRecordHolidays(Read(device, (OpCode)0x0A0C0C30, 1)).HolidaySchedule.Single();
            Assert.Equal(new[] { day.Day, day.Month, day.Year, 2 }, new[] { holiday.Day, holiday.Month, holiday.Year, holiday.NumberOfDays });
            Close(view, device);
            File.Delete(file);
        }

        /// <summary>
        /// The holiday sheet's iCalendar import dialog closes on Cancel before any import; a Cancel during an import (from
        /// a server that does not answer) stops it, and the next Cancel closes the dialog.
        /// </summary>
        [Fact]
        public void ICalendarImportDialogCancelsAnImportAndCloses()
        {
            var (view, _, holidays) = OpenSchedule(m_standIn.RcpPort, out RcppDevice device);
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            bool returned = false;
            CalImportForm form = null;
            Control Child(string name) => OnGui(() => All(form).Single(c => c.Name == name));
            void Open()
            {
                returned = false;
                var closedForm = form;
                Gui.BeginInvoke((Action)(() => { Click(All(holidays).Single(c => c.Name == "m_buttonClear")); returned = true; }));
                Assert.True(ProgramHost.WaitFor(() => (form = OnGui(() => Application.OpenForms.OfType<CalImportForm>().FirstOrDefault(f => f != closedForm))) != null));
            }
            bool Closed()
            {
                bool closed = ProgramHost.WaitFor(() => returned, 5000);
                if (!closed)
                    Gui.Invoke((Action)form.Close);
                return closed && OnGui(() => form.DialogResult) == DialogResult.Cancel;
            }

            Open();
            Gui.Invoke((Action)((Button)Child("m_cancel")).PerformClick);
            Assert.True(Closed());

            Open();
            Gui.Invoke((Action)(() =>
            {
                ((ComboBox)Child("m_importSource")).SelectedIndex = 2;
                Child("m_url").Text = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/holidays.ics";
            }));
            Gui.Invoke((Action)((Button)Child("m_import")).PerformClick);
            Gui.Invoke((Action)((Button)Child("m_cancel")).PerformClick);
            Assert.Equal("Operations canceled.", OnGui(() => Child("m_status").Text));
            Gui.Invoke((Action)((Button)Child("m_cancel")).PerformClick);
            Assert.True(Closed());
            silent.Stop();
            Close(view, device);
        }

        /// <summary>The schedule page for the camera3 stand-in of the fixture and a second one, both selected, its weekday
        /// sheet's reset made; the second stand-in is left to the caller.</summary>
        private (DevicesView, RecordingScheduler3<FormsRecordingScheduler>, RcppDevice[]) ResetScheduleOfTwo(StandIns second)
        {
            ProgramHost.Ensure();
            RcppDevice[] devices = new[] { m_standIn.RcpPort, second.RcpPort1 }
                .Select(port => new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{StandIns.Password}@127.0.0.1:{port}"))).ToArray();
            foreach (RcppDevice device in devices)
                DeviceManager.Add(device);
            DevicesView view = Show(devices);
            Gui.Invoke((Action)(() => ((DeviceConfigView)view.IConfigView).TryNavigateToPage("/RecordingSchedule")));
            RecordingScheduler3<FormsRecordingScheduler> scheduler = null;
            TabPageRecScheduler weekdays = null;
            Assert.True(ProgramHost.WaitFor(() => OnGui(() =>
            {
                scheduler = view.SelectedPage?.GetControlByCID("/RecordingSchedule/Schedule/Scheduler") as RecordingScheduler3<FormsRecordingScheduler>;
                weekdays = (scheduler?.Control is FormsRecordingScheduler forms)
                    ? All(forms).OfType<TabPageRecScheduler>().SingleOrDefault(s => s.SheetMode == SheetModeEnum.Weekdays) : null;
                return weekdays?.ProfileList.RecordingProfileNames.ContainsValue("Day") == true;
            })));
            Gui.Invoke((Action)(() => Click(All(weekdays).Single(c => c.Name == "m_buttonSelectAll"))));
            return (view, scheduler, devices);
        }

        private static void CloseAll(DevicesView view, RcppDevice[] devices)
        {
            Gui.Invoke((Action)view.Shutdown);
            foreach (RcppDevice device in devices)
                DeviceManager.Remove(device);
        }

        /// <summary>With two devices selected the page reports the schedule saved once both devices' writes have answered.</summary>
        [Fact]
        public void ScheduleSavedToTwoDevicesIsReportedAfterBothAnswered()
        {
            using (var second = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera3.txt"))
            {
                var (view, scheduler, devices) = ResetScheduleOfTwo(second);
                int answered = 0;
                view.IConfigView.pageValuesSaved += (v, page, success, message) => answered = scheduler.ReceivedCount;
                Assert.True(Save(view));
                Assert.Equal(2, answered);
                CloseAll(view, devices);
            }
        }

        /// <summary>With two devices selected, a save whose write to one of them fails (its stand-in has ended) is reported failed.</summary>
        [Fact]
        public void ScheduleSavedToTwoDevicesOfWhichOneIsGoneIsReportedFailed()
        {
            var second = new StandIns(StandIns.FreePort(SocketType.Dgram, ProtocolType.Udp), "camera3.txt");
            var (view, _, devices) = ResetScheduleOfTwo(second);
            second.Dispose();
            Assert.False(Save(view));
            CloseAll(view, devices);
        }
    }
}
