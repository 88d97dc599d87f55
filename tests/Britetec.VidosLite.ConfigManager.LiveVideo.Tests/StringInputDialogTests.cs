using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Devices.Tests;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.LiveVideo.Tests
{
    public class StringInputDialogTests
    {
        /// <summary>A caller that needs a value (camera control's "Create Preset") gets no OK while the text is empty.</summary>
        [Fact]
        public void OkStaysOffWhileTheRequiredValueIsEmpty()
        {
            ProgramHost.Ensure();
            var gui = (Control)Settings.Settings.GuiThreadSynchronizingObject;
            gui.Invoke((System.Action)(() =>
            {
                using (var dlg = new Dialogs.StringInputDialog("", "Name", "Create Preset", null))
                {
                    dlg.DisableOkButtonOnEmptyValue = true;
                    Button ok = (Button)dlg.AcceptButton;
                    TextBox text = All(dlg).OfType<TextBox>().Single();
                    Assert.False(ok.Enabled);
                    text.Text = "Door";
                    Assert.True(ok.Enabled);
                    text.Text = "";
                    Assert.False(ok.Enabled);
                }
            }));
        }

        private static System.Collections.Generic.IEnumerable<Control> All(Control parent) =>
            parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
