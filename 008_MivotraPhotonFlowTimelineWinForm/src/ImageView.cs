/*
 * Design-time dialog of ImageEditor: lists the images embedded in this assembly and returns the
 * chosen resource name in SelectedImage.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	/// <summary>
	/// Keeps resource names ending in .png, .bmp, .gif or .jpg, and closes with OK by the button,
	/// by Enter or by a double-click on an item.
	/// </summary>
	internal class ImageView : Form
	{
		private ListBox m_list = new ListBox();

		public ImageView()
		{
			Text = "Images";
			m_list.Dock = DockStyle.Fill;
			foreach (string name in Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				// Lower-casing first makes the extension test case-insensitive, while the list
				// keeps the name as stored.
				string lower = name.ToLowerInvariant();
				if (lower.EndsWith(".png") || lower.EndsWith(".bmp") || lower.EndsWith(".gif") || lower.EndsWith(".jpg"))
					m_list.Items.Add(name);
			}
			m_list.DoubleClick += (s, e) => { if (m_list.SelectedItem != null) DialogResult = DialogResult.OK; };
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(m_list);
			Controls.Add(ok);
			AcceptButton = ok;
		}

		public string SelectedImage
		{
			// Null when nothing is selected, which the OK button still allows.
			get { return m_list.SelectedItem as string; }
		}
	}
}
