/*
 * Creates the splash view's controls and fills its icon image from an embedded SVG resource.
 */
using System.Windows.Controls;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public partial class SplashScreenView : UserControl
    {
        public SplashScreenView()
        {
            this.InitializeComponent();
            m_iconImage.Source = EmbeddedImageSourceLoader.LoadSvg("Icons.ConfigurationManagerIconWrench.svg");
        }
    }
}
