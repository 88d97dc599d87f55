/*
 * Stand-in for AxPhotonFlowLib.AxCameo, the Windows Forms wrapper (AxHost) of the PhotonFlowLib
 * video display ActiveX control. ActiveX controls do not run under Mono, so this is a plain
 * control: it shows its background picture, decodes and renders nothing, and hands out a
 * PhotonFlowLib.CameoClass as its OCX. Its mouse and video status events are raised only by
 * the display's own clicks (double click, right click).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PhotonFlowLib;

namespace AxPhotonFlowLib
{
	public delegate void _ICameoEvents_MouseActionEventHandler(object sender, _ICameoEvents_MouseActionEvent e);
	public delegate void _ICameoEvents_VideoStatusEventHandler(object sender, _ICameoEvents_VideoStatusEvent e);

	public class _ICameoEvents_MouseActionEvent
	{
		public MouseEventEnum evt;
		public int x;
		public int y;

		public _ICameoEvents_MouseActionEvent(MouseEventEnum evt, int x, int y)
		{
			this.evt = evt;
			this.x = x;
			this.y = y;
		}
	}

	public class _ICameoEvents_VideoStatusEvent
	{
		public VideoStatusEnum status;
		public object pDataStream;
		public object pInfo;

		public _ICameoEvents_VideoStatusEvent(VideoStatusEnum status, object pDataStream, object pInfo)
		{
			this.status = status;
			this.pDataStream = pDataStream;
			this.pInfo = pInfo;
		}
	}

	public class AxCameo : Control, ISupportInitialize
	{
		private CameoClass m_ocx;
		private Image m_backgroundPicture;

		public event _ICameoEvents_MouseActionEventHandler MouseAction;
		public event _ICameoEvents_VideoStatusEventHandler VideoStatus;

		public AxCameo()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			BackColor = Color.Black;
		}

		public Image BackgroundPicture
		{
			get { return m_backgroundPicture; }
			set { m_backgroundPicture = value; Invalidate(); }
		}

		public void BeginInit()
		{
		}

		public void EndInit()
		{
			if (m_ocx == null)
			{
				m_ocx = new CameoClass();
				AttachInterfaces();
			}
		}

		/// <summary>Called once the OCX exists (at EndInit), as the AxHost wrapper does.</summary>
		protected virtual void AttachInterfaces()
		{
		}

		public object GetOcx()
		{
			if (m_ocx == null)
			{
				EndInit();
			}
			return m_ocx;
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			base.OnMouseDoubleClick(e);
			MouseAction?.Invoke(this, new _ICameoEvents_MouseActionEvent(MouseEventEnum.MouseEvent_DblClick, e.X, e.Y));
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			if (e.Button == MouseButtons.Right)
			{
				MouseAction?.Invoke(this, new _ICameoEvents_MouseActionEvent(MouseEventEnum.MouseEvent_RightClick, e.X, e.Y));
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (m_backgroundPicture != null)
			{
				e.Graphics.DrawImage(m_backgroundPicture, ClientRectangle);
			}
		}
	}
}
