using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Defines a WinFormsConfigView
	/// </summary>
	public interface IFormsConfigView : IConfigView
	{
		/// <summary>
		/// Gets the controls container.
		/// </summary>
		/// <value>The controls container.</value>
		Panel FormsControl { get; }

		/// <summary>
		/// Sets the full screen mode.
		/// </summary>
		/// <value><c>true</c> if [full screen mode]; otherwise, <c>false</c>.</value>
		bool FullScreenMode { set; }

        /// <summary>
        ///  highlights the differences in configuration
        /// </summary>
        void Highlight(HighlightMode mode, IEnumerable<string> controls = null);
	}
}
