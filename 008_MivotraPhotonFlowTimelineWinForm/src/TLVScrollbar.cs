/*
 * The timeline's vertical scrollbar: one step per row item, docked at the right of the TLArea.
 */
using System.Windows.Forms;

namespace Mivotra.PhotonFlow.Timeline.WinForms
{
	internal class TLVScrollbar : VScrollBar
	{
		private TLArea m_area;
		private TLAppearance m_appearance;

		public TLVScrollbar(TLArea area, TLAppearance appearance)
		{
			m_area = area;
			m_appearance = appearance;
			SmallChange = 1;
			LargeChange = 1;
		}
	}
}
