/*
 * Design-time editor that picks a property value, such as ImageControl.Images, in a modal
 * ImageView dialog. Cancelling returns the original value unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Design;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	internal class ImageEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			object res = value;

			using (ImageView iv = new ImageView())
			{
				if (iv.ShowDialog() == DialogResult.OK)
				{
					res = iv.SelectedImage;
				}
			}

			return res;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}		
	}
}
