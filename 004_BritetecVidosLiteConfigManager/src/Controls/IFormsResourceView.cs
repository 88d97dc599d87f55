/*
 * Windows Forms version of a resource view. It adds a status message event, the Forms config view,
 * the hosting user control, the tree and the filter control. It can filter, limit the filter to
 * the tree, or open the device allocation editor.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Interface realizing a resource view that is not WebBrowser
	/// </summary>
   public interface IFormsResourceView : IResourceView, IDisposable
   {
		/// <summary>
		/// Sends the status MSG.
		/// </summary>
		event SendStatusMsgEvent sendStatusMsg;

		/// <summary>
		/// Gets the display configuration.
		/// </summary>
		/// <value>The display configuration.</value>
		IFormsConfigView FormsConfigView { get; }

        /// <summary>
        /// The UserControl that places this view on a form.
        /// </summary>
        UserControl FormsControl { get; }//see MPT-2870

		/// <summary>
		/// Gets the tree.
		/// </summary>
		/// <value>The tree.</value>
		DBTreeListView Tree { get; }

		/// <summary>
		/// Gets the filter.
		/// </summary>
		/// <value>The filter.</value>
		FilterControl FilterControl { get; }

		/// <summary>
		/// Show only matches in tree
		/// </summary>
		bool FilterOverTree { set; }

      void ShowDeviceAllocationEditor();

      /// <summary>
      /// Filter
      /// </summary>
      void Filter();
	}
}
