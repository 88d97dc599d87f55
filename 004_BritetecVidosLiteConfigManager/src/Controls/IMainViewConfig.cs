/*
 * Contract between the main view and the control that holds configuration pages: the selected
 * config view, adding a Forms config view for a resource, and looking one up.
 */
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Defines an interface between the control holding one or more configuration pages and the MainView.
	/// </summary>
	public interface IMainViewConfig
	{
		/// <summary>
		/// Gets the selected configuration view.
		/// </summary>
		/// <value>The selected configuration view.</value>
		IConfigView SelectedConfigView { get; }

		/// <summary>
		/// Add additional configurator.
		/// </summary>
		/// <param name="configControl"></param>
		/// <param name="resource"></param>
		void AddConfigControl(IFormsConfigView configControl, CM_Resource resource);

      /// <summary>
      /// Lookup by resource; the read side of AddConfigControl.
      /// </summary>
      IConfigView GetConfigView(CM_Resource resource);
	}
}
