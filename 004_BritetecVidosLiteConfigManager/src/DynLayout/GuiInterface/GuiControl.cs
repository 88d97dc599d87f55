/*
 * The audio
 * alarm panel, the equalizer rows of the trigger levels and of the sensitivities, wide enough for the sliders of all
 * bands; the page's controls the panel manages (the alarm switch, the line's name) stand above the rows.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface
{
    public class GuiControl : UserControl
    {
        public GuiControl()
        {
            Height = 340;
            Width = AudioAlarm.BandsCount * 40;
            EqualizerSensitivity.Dock = DockStyle.Top;
            EqualizerTrigger.Dock = DockStyle.Top;
            Controls.Add(EqualizerSensitivity);
            Controls.Add(EqualizerTrigger);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control == EqualizerTrigger || e.Control == EqualizerSensitivity)
                return;
            e.Control.Dock = DockStyle.Top;
            Height += e.Control.Height;
        }

        public AudioEqualizer EqualizerTrigger { get; } = new AudioEqualizer("Trigger level", true);

        public AudioEqualizer EqualizerSensitivity { get; } = new AudioEqualizer("Sensitivity", false);
    }
}
