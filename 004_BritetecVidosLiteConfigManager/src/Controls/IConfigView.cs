using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources.Controls;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Defines a view showing the configuration pages of a resource
	/// </summary>
	public interface IConfigView
	{
		/// <summary>
		/// Occurs when the values of a page have been saved.
		/// </summary>
		event Action<IConfigView, LogicDynTabPage, bool, string> pageValuesSaved;

		/// <summary>
		/// Gets the tab control.
		/// </summary>
		IDynTabControl DynTabControl { get; }

		/// <summary>
		/// Gets or sets a value indicating whether [active view].
		/// </summary>
		bool ActiveView { get; set; }

		/// <summary>
		/// Gets the device / system monitor control.
		/// </summary>
		DevSysMonitorControl DevSysMonitorControl { get; }

		/// <summary>
		/// Gets the selected tab page.
		/// </summary>
		LogicDynTabPage SelectedPage { get; }

		/// <summary>
		/// Raises the pageValuesSaved event.
		/// </summary>
		void SendPageValuesSaved(LogicDynTabPage page, bool success, string message);

		/// <summary>
		/// Enables or disables the save button.
		/// </summary>
		void SaveButtonEnabled(bool enabled);

		/// <summary>
		/// Shutdowns this instance.
		/// </summary>
		void Shutdown();

		/// <summary>
		/// Clears this instance.
		/// </summary>
		void Clear();

		/// <summary>
		/// Checks for changed values.
		/// </summary>
		bool CheckChangedValues();

		/// <summary>
		/// Sets the info message.
		/// </summary>
		void SetInfoMessage(InfoMessageItem im);

		/// <summary>
		/// Sets the web app.
		/// </summary>
		void SetWebApp(IDictionary<string, string> attributes);

		/// <summary>
		/// Initializes the dynamic layout.
		/// </summary>
		void InitDynLayout();

		/// <summary>
		/// Tries to navigate to the page.
		/// </summary>
		bool TryNavigateToPage(string absoluteCID);

		/// <summary>
		/// Reloads the values.
		/// </summary>
		void ReloadValues();

		/// <summary>
		/// Called on freezing / unfreezing.
		/// </summary>
		void OnFreeze(bool on);
	}
}
