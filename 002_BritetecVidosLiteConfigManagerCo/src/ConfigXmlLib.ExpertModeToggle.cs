
/*
 * Enables or disables the IFrameQP and MinPFrameQP controls together, passing the current Value as
 * the enable flag.
 */
namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_0AC10B8FD98F826CF3689E13B954EC1A31A2D860__OnGuiAction ()
        {
            Enable (Value, "IFrameQP", "MinPFrameQP");
        }
    }
}
