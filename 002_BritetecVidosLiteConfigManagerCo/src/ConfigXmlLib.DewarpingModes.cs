/*
 * Builds the choices for the Mode control from the byte list received for the current control.
 * Each byte from 0 to 6 becomes a translated "n=label" entry, and entries are joined with '|'.
 * Byte 7 is kept only when FwVersionBE(2368) holds, and larger bytes are dropped.
 */
using System;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public partial class ConfigXmlLib : ConfigXmlLibBase
    {
        private void HK_F117DBE83F979B217E6AF5602F1B2852DA9D0542__OnValuesReceivedCtrl ()
        {
            string[] dest = new string[] { "Mode" };

            if (!Exists (dest))
                return;

            // When the control holds several values, Mode is marked as multiple and no value map
            // is built.
            if (MultipleValue (CID))
            {
                SetMultipleValue (dest);
                return;
            }

            var arr = GetByteArr (CID);

            // A null or empty list returns before SetValueMap, so Mode keeps its previous map.
            if (arr == null || arr.Length == 0)
                return;

            StringBuilder sb = new StringBuilder ();

            foreach (var val in arr)
            {
                // Example: bytes {0,3,7,9} give "0=No dewarping|3=Panoramic", and "|7=E-PTZ
                // upright" is added only if FwVersionBE(2368) is true.
                if (val > 7 || (val == 7 && !FwVersionBE (2368)))
                    continue;

                // The separator goes only between entries, never before the first.
                if (sb.Length > 0)
                    sb.Append ('|');

                if (val == 0)
                    sb.Append (tr ("0=No dewarping"));

                if (val == 1)
                    sb.Append (tr ("1=E-PTZ"));

                if (val == 2)
                    sb.Append (tr ("2=Quad"));

                if (val == 3)
                    sb.Append (tr ("3=Panoramic"));

                if (val == 4)
                    sb.Append (tr ("4=Double panoramic"));

                if (val == 5)
                    sb.Append (tr ("5=Corridor"));

                if (val == 6)
                    sb.Append (tr ("6=Full panoramic"));

                if (FwVersionBE (2368))
                {
                    if (val == 7)
                        sb.Append (tr ("7=E-PTZ upright"));
                }
            }

            SetValueMap (sb.ToString (), dest);
        }
    }
}
