/*
 * The audio
 * alarm panel, the equalizer rows of the trigger levels and of the sensitivities.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GuiInterface
{
    public class GuiControl : UserControl
    {
        public GuiControl()
        {
            Height = 340;
            EqualizerSensitivity.Dock = DockStyle.Top;
            EqualizerTrigger.Dock = DockStyle.Top;
            Controls.Add(EqualizerSensitivity);
            Controls.Add(EqualizerTrigger);
        }

        public AudioEqualizer EqualizerTrigger { get; } = new AudioEqualizer("Trigger level", true);

        public AudioEqualizer EqualizerSensitivity { get; } = new AudioEqualizer("Sensitivity", false);
    }
}
