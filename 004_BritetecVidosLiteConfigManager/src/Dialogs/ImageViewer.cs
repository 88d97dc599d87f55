/*
 * A
 * window that shows one image, scaled to fit, and disposes the image when it closes.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    /// <summary>
    /// Takes over the image it is given: the image is disposed when the viewer is disposed.
    /// </summary>
    public class ImageViewer : Form
    {
        private readonly PictureBox m_pictureBox;

        public ImageViewer(Image image)
        {
            m_pictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, Image = image };
            Controls.Add(m_pictureBox);
            // The client area starts at the image's pixel size; with no image the form keeps its
            // default size.
            if (image != null) ClientSize = image.Size;
            StartPosition = FormStartPosition.CenterScreen;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing Image after disposing it keeps the picture box from holding or painting a
            // disposed image; the caller must not use the image afterwards.
            if (disposing && m_pictureBox.Image != null)
            {
                m_pictureBox.Image.Dispose();
                m_pictureBox.Image = null;
            }
            base.Dispose(disposing);
        }
    }
}
