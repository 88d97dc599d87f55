/*
 * The top menu bar of the main window, which carries the device/system monitor when it exists
 * (FormsDeviceConfigView: with a TopMenu the view shows no monitor of its own and hands out the
 * bar's one). TopMenuControl is the bar once it has been created.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Resources.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TopMenu : Panel
    {
        public static TopMenu TopMenuControl { get; private set; }

        public DevSysMonitorControl m_devSysMonitorControl;

        public TopMenu()
        {
            Dock = DockStyle.Top;
            Height = WinUtil.REM_3_0;
            m_devSysMonitorControl = new DevSysMonitorControl(CustomBorder.BorderStyleEn.None, true, true, true, WinUtil.REM_3_0);
            m_devSysMonitorControl.Dock = DockStyle.Right;
            Controls.Add(m_devSysMonitorControl);
            TopMenuControl = this;
            Disposed += (s, e) => { if (TopMenuControl == this) TopMenuControl = null; };
        }
    }
}
