/*
 * BiCom command ids of the privacy-mask page (PrivacyMasks, PrivacyMasksPageLogic), as
 * patterns over the ids the page reads and writes. "X" in the comments is the mask number
 * that BiComConverter.ConvertCommand puts into the id; the patterns were written from those ids.
 */
using System.Text.RegularExpressions;

namespace Mivotra.Config.ConfigManager.Shared.Constants.BiCom
{
    public static class BiCom
    {
        public static class PrivacyMask
        {
            /// <summary>mask position, 8 bytes (bicom:000638XB01a)</summary>
            public static readonly Regex RegExPM = new Regex(@"^bicom:000638[0-9A-F]B01a$");
            /// <summary>mask style (bicom:000638XA01us)</summary>
            public static readonly Regex RegExPMStyle = new Regex(@"^bicom:000638[0-9A-F]A01us$");
            /// <summary>mask enable (bicom:000638X101us)</summary>
            public static readonly Regex RegExPMEnable = new Regex(@"^bicom:000638[0-9A-F]101us$");
            /// <summary>zoom threshold (bicom:000638XC01us)</summary>
            public static readonly Regex RegExPMThreshold = new Regex(@"^bicom:000638[0-9A-F]C01us$");
            /// <summary>reply to SaveMaskPos (bicom:000638X080us)</summary>
            public static readonly Regex RegExPMPosSave = new Regex(@"^bicom:000638[0-9A-F]080us$");
            /// <summary>reply to a mask write (the "2us" ids: bicom:000638XA02us, X102us, XC02us)</summary>
            public static readonly Regex RegExPMSave = new Regex(@"^bicom:000638[0-9A-F][0-9A-F]02us$");
            /// <summary>camera privacy zone: window 0-3, part 0 (on/off) or 1-4 (X1, Y1, X2, Y2) (bicom:000403WP01us)</summary>
            public static readonly Regex RegExPrivacyZone = new Regex(@"^bicom:000403[0-3][0-4]01us$");
        }
    }
}
