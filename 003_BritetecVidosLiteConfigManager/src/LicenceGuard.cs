/*
 * Shows a warning message box, kept on top, with the text "License type is:" under the title
 * "License information"; tr wraps the translator using the "LicenceGuard" context.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager
{
    public class LicenceGuard
    {
        public static String tr(String text)
        {
            return Britetec.Translator.Translate("LicenceGuard", text);
        }

        public static string MessageInputsExceeded()
        {
            return "License type is:";
        }

        public static void ShowMessageInputsExceeded()
        {
            // The message and caption are passed through as given, with only an OK button and a
            // warning icon.
            TopMostMessageBox.Show(MessageInputsExceeded(),
                                    "License information",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Warning);
        }
    }
}
