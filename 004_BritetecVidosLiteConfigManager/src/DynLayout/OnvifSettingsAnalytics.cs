/*
 * The transformation applied to
 * the coordinates of ONVIF analytics (settings Advanced/onvif/AnTransformation*): a translation
 * and a scale, each with an X and a Y.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public static class OnvifSettingsAnalytics
    {
        public class Vector
        {
            public float X;
            public float Y;
        }

        public class Transform
        {
            public Vector Translate = new Vector();
            public Vector Scale = new Vector();
        }
    }
}
