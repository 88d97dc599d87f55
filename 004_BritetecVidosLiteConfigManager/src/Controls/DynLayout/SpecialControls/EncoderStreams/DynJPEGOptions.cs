/*
 * Turns an encoder's binary stream-option data into value maps for the dynamic layout: each map is
 * one string of key=label pairs joined by '|', and the structure's CID chooses which map is built.
 * Resolution and image-size maps are read from ConfJpegStreamSetupOptionsVerbose, the
 * maximum-frame-rate map from ConfJpegStreamFrameRates, and the list of all frame rates from a
 * fixed table. Rates are held as thousandths of the displayed number. The control registers itself
 * through a lazily created ClassInfo under the name jpegStreamSetup.
 */
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;



namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.EncoderStreams
{
    public class DynJPEGOptions : DynStructControl
    {
        private static string tr(string text)
        {
            return Translator.Translate("DynJPEGOptions", text);
        }

        #region Class info
        static ClassInfo m_classInfo = null;
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        public static IDynControl CreateDynControl(Attributes a) { return new DynJPEGOptions(); }

        /// <summary>
        /// Creates the ClassInfo on the first call and returns that same object on every later
        /// call; desktop and web creation both use the same factory method.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("jpegStreamSetup");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #endregion	
        #region IDynControl members

        /// <summary>
        /// Fixed rates in thousandths of the displayed value, so 8333 is shown as 8.333 and 12500
        /// as 12.5.
        /// </summary>
        private static int[] frameRates = new int[] { 1000, 2000, 3000, 4000, 4500, 5000, 6000, 8000, 8333, 9000, 10000, 12000, 12500, 15000, 20000, 25000, 30000, 50000, 60000 };

        protected override bool GetValue(byte[] arr, StructInfo structInfo, int siStartOffset, ref string val)
        {
            // Data under four bytes yields false and leaves val untouched. A CID that no branch
            // matches yields true with an empty string. The allFrRates branch also needs this
            // length check, although it never reads arr.
            if ((arr == null) || (arr.Length < 4)) { return false; }

            StringBuilder builder = new StringBuilder();
            string bestPossible = tr("Best possible");

            if (structInfo.CID == "valuemapRes")
            {
                var data = new ConfJpegStreamSetupOptionsVerbose(arr);
                foreach (var option in data.JpegOptions)
                {
                    // The separator goes before every pair except the first, so the result has no
                    // leading or trailing '|'.
                    if (builder.Length > 0) { builder.Append('|'); }
                    builder.Append(option.ID);
                    builder.Append("=");
                    // A zero width or height stands for the best possible size and shows the
                    // translated text. Otherwise, ID 2 with 1280 by 720 becomes 2 followed by the
                    // name from GetVideoResolution when that call knows the size, or else 2=1280 x
                    // 720.
                    if ((option.Width == 0) || (option.Height == 0))
                    {
                        builder.Append(bestPossible);
                    }
                    else
                    {
                        string name = "";
                        if (DynLayoutTools.GetVideoResolution(option.Width, option.Height, out name))
                        {
                            builder.Append(name);
                        }
                        else
                        {
                            builder.Append(option.Width);
                            builder.Append(" x ");
                            builder.Append(option.Height);
                        }
                    }
                }
            }
            else if (structInfo.CID == "valuemapImgSize")
            {
                var data = new ConfJpegStreamSetupOptionsVerbose(arr);
                foreach (var option in data.JpegOptions)
                {
                    if (builder.Length > 0) { builder.Append('|'); }
                    if ((option.Width == 0) || (option.Height == 0))
                    {
                        builder.Append("Max=" + bestPossible);
                    }
                    else
                    {
                        // The key is width and height joined by a comma, so 640 by 480 gives
                        // 640,480=640 x 480.
                        builder.Append(string.Format("{0},{1}={0} x {1}", option.Width, option.Height));
                    }
                }
            }
            else if (structInfo.CID == "valuemapMaxFrRate")
            {
                var data = new ConfJpegStreamFrameRates(arr);
                foreach (var option in data.MaximumFrameRates)
                {
                    if (builder.Length > 0) builder.Append("|");
                    // Whole rates show as integers, so 25000 gives 25000=25; other rates use up to
                    // three decimals, so 8333 gives 8333=8.333.
                    if (option % 1000 == 0)
                    {
                        builder.Append(string.Format("{0}={1}", option, option / 1000));
                    }
                    else
                    {
                        builder.Append(string.Format("{0}={1:0.###}", option, (float)option / 1000));
                    }
                }
            }
            else if (structInfo.CID == "allFrRates")
            {
                foreach (var fr in frameRates)
                {
                    if (builder.Length > 0) { builder.Append("|"); }
                    string s = string.Format("{0}={1}", fr, fr / 1000);
                    if ((fr % 1000) != 0)
                    {
                        // Dividing as a decimal gives an exact quotient, so 4500 becomes 4500=4.5.
                        decimal d = fr;
                        d /= 1000;
                        s = string.Format("{0}={1:0.###}", fr, d);
                    }
                    builder.Append(s);
                }
            }
            val = builder.ToString();
            return true;
        }

        #endregion
    }
}
