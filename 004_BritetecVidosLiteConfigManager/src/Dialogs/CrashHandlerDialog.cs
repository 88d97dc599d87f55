/*
 * Shows a crash report: the error text goes into the read-only text box, the heading and guidance
 * are translated, and the guidance ends with the folder where the log and dump files are written.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public partial class CrashHandlerDialog : System.Windows.Forms.Form
	{
		/// <summary>
		/// Looks up the text under the "CrashHandlerDialog" translation context, so every string in
		/// this dialog shares one context.
		/// </summary>
		private string tr(string text)
		{
			return Britetec.Translator.Translate("CrashHandlerDialog", text);
		}

        public CrashHandlerDialog(string errorMsg)
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            Icon = Britetec.VidosLite.ConfigManager.Icons.IconManager.CmIcon;
            BackColor = ColorScheme.DialogBackgroundColor;

			// WordWrap is off in the designer, so long stack-trace lines scroll sideways instead
			// of wrapping.
			m_richTextBox.Text = errorMsg;
            m_labelHeadMsg.Text = tr("We are sorry, Configuration Manager closed unexpectedly.");
            m_labelToDo.Text   = tr("You might want to send a bug report for this application. Please include as much information as possible.\nIf you have a way to reproduce the error, include this also.");
			// The path is appended after translation, so the translated string never contains a
			// machine-specific path.
			m_labelToDo.Text   += "\nA log file and dump file has been created at " + Config.GetDumpfilePath(Config.App.ConfigManager);
		}
	}
}
