/*
 * Shows a fixed license notice in a top-most warning box with an OK button; text and caption are
 * passed as they are, without going through tr.
 */
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility {
    public class LicenceGuard {
        public static string tr(string text) {
            return Britetec.Translator.Translate("LicenceGuard", text);
        }

        public static string MessageInputsExceeded() {
            return "License type is:";
        }

        public static void ShowMessageInputsExceeded() {
            TopMostMessageBox.Show(MessageInputsExceeded(), "License information", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
