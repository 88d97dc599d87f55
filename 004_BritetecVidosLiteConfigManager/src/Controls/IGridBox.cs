using System.Drawing;

namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Defines an interface between the actual grid box and the logic of the data shown in it
	/// </summary>
    public interface IGridBox
    {
		/// <summary>
		/// Gets the logic.
		/// </summary>
		/// <value>The logic.</value>
        GridBoxEditorLogic Logic { get; }

		/// <summary>
		/// Gets or sets the image.
		/// </summary>
		/// <value>The image.</value>
        Image Image { get; set; }

        /// <summary>
        /// Refresh
        /// </summary>
        void Refresh();

        /// <summary>
        /// Width
        /// </summary>
        int Width { get; set; }

        /// <summary>
        /// Height
        /// </summary>
        int Height { get; set; }
    }
}
