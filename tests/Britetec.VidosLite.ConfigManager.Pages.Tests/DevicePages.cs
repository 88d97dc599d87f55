using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    /// <summary>Opens the device pages of the shipped layouts (conf/DeviceConfig) for a device stand-in (shared with the recording tests).</summary>
    internal static class DevicePages
    {
        /// <summary>The devices' resource view with its device pages, as FormsDeviceResourceView makes it (no tree).</summary>
        internal class DevicesView : DeviceResourceView
        {
            public DevicesView()
            {
                m_configView = m_deviceConfigView = new FormsDeviceConfigView(this);
            }
        }

        /// <summary>The device pages for the stand-in at the port, its identity page loaded; with camerasKnown the device's
        /// initial values (its cameras) are in before it is selected, as for a device the scan has loaded.</summary>
        internal static DevicesView Open(int port, string name, out RcppDevice device, bool camerasKnown = false, string password = StandIns.Password)
        {
            ProgramHost.Ensure();
            var loaded = device = new RcppDevice(DeviceType.Unknown, "Camera", new Url($"rcpp://{StandIns.User}:{password}@127.0.0.1:{port}"));
            DeviceManager.Add(device);
            if (camerasKnown)
            {
                device.LoadInitialValues(LoadInitialValuesMode.All, null);
                Assert.True(ProgramHost.WaitFor(() => loaded.InitialValuesState == InitialValuesState.Complete));
            }
            DevicesView view = Show(device);
            Assert.True(ProgramHost.WaitFor(() => Value(view, "/Identification/Unit/UnitName") == name));
            return view;
        }

        /// <summary>The device pages with the devices (DeviceManager's) selected, once they are built for them.</summary>
        internal static DevicesView Show(params IDevice[] devices)
        {
            ProgramHost.Ensure();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            // the layouts beside the program's folder (the test host shadow-copies the program)
            Config.BinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Britetec.VidosLite.ConfigManager.exe");
            DevicesView view = null;
            bool selected = false;
            var target = new IoTarget(devices);
            gui.Invoke((Action)(() =>
            {
                view = new DevicesView();
                var window = new Form();
                window.Controls.Add(((IFormsConfigView)view.IConfigView).FormsControl);
                Assert.NotEqual(IntPtr.Zero, window.Handle);
                // raised when the device's initial values are in, after the pages were built for it
                view.selectedTargetChanged += t => selected = true;
                view.Select(target, string.Empty);
            }));
            Assert.True(ProgramHost.WaitFor(() => selected));
            return view;
        }

        /// <summary>The value the control of the selected page shows (null while the page has no such control).</summary>
        internal static string Value(DevicesView view, string cid)
        {
            return (string)((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<string>)(() => view.SelectedPage?.GetControlByCID(cid)?.ValueString));
        }

        /// <summary>The message a control shows with an error mark (the tool tip of its window), or null when it shows no error.</summary>
        internal static string ErrorShown(IDynControl control)
        {
            return (string)((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<string>)(() =>
            {
                if (!(control.Control is Design.GalvoBex.IStatus status) || (status.Status & Design.GalvoBex.ControlStatus.Error) == 0) return null;
                for (Type type = control.Control.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance))
                        if (field.FieldType == typeof(ToolTip) && ((ToolTip)field.GetValue(control.Control)).GetToolTip(control.Control) is string tip && tip.Length > 0) return tip;
                return string.Empty;
            }));
        }

        /// <summary>The device's value, read past the pages.</summary>
        internal static object Read(RcppDevice device, OpCode opCode, ushort num)
        {
            ValueOptions read = null;
            device.ReadDeviceValue(opCode, num, new ValueOptions((id, val, vo) => read = vo));
            Assert.True(ProgramHost.WaitFor(() => read != null));
            return read.Value;
        }

        /// <summary>Makes the edit on the GUI thread, saves the page and waits until the save succeeded.</summary>
        internal static void EditAndSave(DevicesView view, Action edit)
        {
            bool? saved = null;
            view.IConfigView.pageValuesSaved += (v, page, success, message) => saved = success;
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() =>
            {
                edit();
                view.Save(false);
            }));
            Assert.True(ProgramHost.WaitFor(() => saved.HasValue));
            Assert.True(saved);
        }

        /// <summary>Clicks the control as a click does (the test window is not shown, so PerformClick would not click); a
        /// dialog the click opens does not hold the caller.</summary>
        internal static void Click(IDynControl control)
        {
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).BeginInvoke((Action)(() => typeof(Control)
                .GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control.Control, new object[] { EventArgs.Empty })));
        }

        /// <summary>Gives Mono's file dialog, once it is open, the file and presses its button.</summary>
        internal static void ChooseFile(string file, string button)
        {
            // Mono's file dialog opens in its last folder, else the desktop, and takes no file while that folder is missing
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Form chooser = null;
            Assert.True(ProgramHost.WaitFor(() => (chooser = (Form)((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Func<Form>)(() =>
                Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "DialogForm")))) != null));
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)(() =>
            {
                All(chooser).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                All(chooser).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
            }));
        }

        internal static System.Collections.Generic.IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        internal static void Close(DevicesView view, IDevice device)
        {
            ((Control)Settings.Settings.GuiThreadSynchronizingObject).Invoke((Action)view.Shutdown);
            DeviceManager.Remove(device);
        }
    }
}
