/*
 * Declares a grid box with an image, a read-only logic object, settable width and height, and a
 * Refresh call.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public interface IGridBox
    {
        System.Drawing.Image Image
        {
            get;
            set;
        }
        void Refresh();
        GridBoxEditorLogic Logic
        {
            get;
        }
        int Width
        {
            set;
            get;
        }
        int Height
        {
            set;
            get;
        }
    }
}
