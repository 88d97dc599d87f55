/*
 * A fixed 352 by 288 picture box that shows, zoomed to fit, the reference image handed in by
 * VCAReferenceImage. It falls back to a logo from the appearance resources when created and
 * whenever SetDefaultBG is called.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
  public class VCAReferenceImageControl : UserControl
  {
    private Britetec.VidosLite.ConfigManager.DynLayout.IDynControl m_parent;
    private System.Windows.Forms.PictureBox m_referecnceImagePictureBox;
    private System.ComponentModel.IContainer components;

    public void SetReferenceImage(Image image) {
      // Images that arrive while the parent is missing or frozen are ignored. Otherwise the
      // control takes the new image and disposes the one it replaces, so callers must not use a
      // passed image afterwards.
      if (m_parent == null || m_parent.State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze) return;
      m_referecnceImagePictureBox.Image?.Dispose();
      m_referecnceImagePictureBox.Image = image;
    }

    public void SetDefaultBG()
    {
      Image oldImage = m_referecnceImagePictureBox.Image;
      Image logo = VdnAppearance.Appearance.GetImage("Ixdalin_logo_352x288.png");
      m_referecnceImagePictureBox.Image = logo;
      if (oldImage != null && !ReferenceEquals(oldImage, logo)) oldImage.Dispose();
    }

    public VCAReferenceImageControl(Britetec.VidosLite.ConfigManager.DynLayout.IDynControl parent)
    {
        InitializeComponent();
        m_parent = parent;
        m_referecnceImagePictureBox.Image = VdnAppearance.Appearance.GetImage("Ixdalin_logo_352x288.png");
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

        #region Component Designer generated code

        private void InitializeComponent()
    {
      this.m_referecnceImagePictureBox = new System.Windows.Forms.PictureBox();
      ((System.ComponentModel.ISupportInitialize)(this.m_referecnceImagePictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // m_referecnceImagePictureBox
      // 
      this.m_referecnceImagePictureBox.Location = new System.Drawing.Point(0, 0);
      this.m_referecnceImagePictureBox.Name = "m_referecnceImagePictureBox";
      this.m_referecnceImagePictureBox.Size = new System.Drawing.Size(352, 288);
      this.m_referecnceImagePictureBox.TabIndex = 0;
      this.m_referecnceImagePictureBox.TabStop = false;
      this.m_referecnceImagePictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.m_referecnceImagePictureBox.BackColor = Color.Transparent;
      // 
      // VCAReferenceImageControl
      // 
      this.BackColor = Color.Transparent;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Size = new System.Drawing.Size(352, 288);
      this.Controls.Add(this.m_referecnceImagePictureBox);
      this.Name = "VCAReferenceImageControl";
      ((System.ComponentModel.ISupportInitialize)(this.m_referecnceImagePictureBox)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
