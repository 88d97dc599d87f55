/*
 * Adapts a VcaConfig display control to IVcaConfig without taking a profile lock. Initialize reads
 * a value from the camera as the viproc ID. AttachPlugin creates the control and applies the
 * stored detector and display modes, and Uninitialize disconnects and disposes it. Each step
 * reports through StateChanged. Members that use the control do nothing, or return empty defaults,
 * while none is attached. Upload, download and tag setting do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	internal class SimpleVcaConfig : IVcaConfig, _IVcaConfigEvents_Event
	{
		public event _IVcaConfigEvents_StateChangedEventHandler StateChanged;

		/// <summary>
		/// Set by the Initialize reply and by a successful AttachPlugin.
		/// </summary>
		private uint m_viprocId=0;

		/// <summary>
		/// Kept without a control so AttachPlugin can apply it; Initialize resets it to 0.
		/// </summary>
		private VcaDisplayModesEnum m_displayMode=0;
		private VcaConfig m_config=null;
		private VcaConfigStateEnum m_state;
		private Camera m_camera;
		private Control m_parent;

		#region IVcaConfig Member

		public Control DisplayControl
		{
			get
			{
				return m_config;
			}
		}

		public Camera Camera
		{
			get
			{
				return m_camera;
			}
			set
			{
				m_camera = value;
			}
		}

		public uint ViprocId
		{
			get
			{
				return m_viprocId;
			}
		}

		/// <summary>
		/// Forwarded at once to an existing control; otherwise applied by the next AttachPlugin.
		/// </summary>
		public VcaDisplayModesEnum DisplayMode
		{
			get
			{
				return m_displayMode;
			}
			set
			{
				m_displayMode = value;
				if (m_config != null)
				{
					m_config.DisplayMode = (int)m_displayMode;
				}
			}
		}

		/// <summary>
		/// The getter always builds a new object, with Buffer left unset when no control exists.
		/// The setter is ignored then.
		/// </summary>
		public VcaConfigData Configuration
		{
			get
			{
				VcaConfigData configuration = new VcaConfigDataClass();
				if (m_config != null)
				{
					configuration.Buffer = m_config.Configuration;
				}
				return configuration;
			}
			set
			{
				if (m_config != null)
				{
					m_config.Configuration = value.Buffer;
				}
			}
		}

		/// <summary>
		/// Assigning State directly raises no StateChanged; only ChangeState does.
		/// </summary>
		public VcaConfigStateEnum State
		{
			get
			{
				return m_state;
			}
			set
			{
				m_state = value;
			}
		}

		private void ChangeState(VcaConfigStateEnum state)
		{
			m_state = state;
			if (StateChanged != null)
			{
				StateChanged(this, state);
			}
		}

		/// <summary>
		/// Reports PREPARING, then INITIALIZED, or ERROR when CreateVcaConfig returns null. The
		/// viproc ID is stored only on success.
		/// </summary>
		public void AttachPlugin(uint viprocId, uint pluginID, uint mode, string lang)
		{
			ChangeState(VcaConfigStateEnum.BRITETEC_STATE_PREPARING);
			m_config = VcaConfig.CreateVcaConfig(viprocId, pluginID, lang);
			// no such thing as camera.VCAAlgorithm = lang; in this view (i.e. no lock).

			if (m_config != null)
			{
				m_viprocId = viprocId;
				m_config.DetectorMode = (VcaConfig.DetectorModes)mode;
				m_config.DisplayMode = (int)m_displayMode;
				ChangeState(VcaConfigStateEnum.BRITETEC_STATE_INITIALIZED);

			}
			else
			{
				ChangeState(VcaConfigStateEnum.BRITETEC_STATE_ERROR);
			}
		}

		public bool BackgroundImageSet
		{
			get
			{
				return (m_config != null && m_config.BackgroundImage != null);
			}
		}

		/// <summary>
		/// The old image is disposed only after the new one is assigned; an assignment error is
		/// logged and the old image is kept.
		/// </summary>
		public Image BackgroundImage
		{
			set
			{
				if (m_config != null)
				{
					Image oldImage = m_config.BackgroundImage;
					try
					{
						m_config.BackgroundImage = value;
						if (oldImage != null)
						{
							oldImage.Dispose();
						}
					}
					catch (Exception e)
					{
						CmLog.Log(LoggingCategory.VCA, "Failed to set BackgroundImage " + e.Source + ": " + e.Message);
					}
				}
			}
		}

		public void UploadConfiguration()
		{
		}

		public void DownloadConfiguration()
		{
		}

		public void SetConfigTags(VcaConfigData pConfigTag)
		{
		}

		/// <summary>
		/// Reports BUSY, then ERROR at once without a camera. Otherwise OnResponse finishes later
		/// with READY or ERROR.
		/// </summary>
		public void Initialize()
		{
			ChangeState(VcaConfigStateEnum.BRITETEC_STATE_BUSY);
			m_displayMode = 0;
            if (m_camera == null)
            {
                ChangeState(VcaConfigStateEnum.BRITETEC_STATE_ERROR);
                return;
            }
            m_camera.Device.ReadDeviceValue(OpCode.RcpNameClientCfg, (ushort)m_camera.ID, new ValueOptions(m_parent, OnResponse));
		}

		/// <summary>
		/// The reply value becomes the viproc ID through Convert.ToUInt32.
		/// </summary>
		private void OnResponse(string id, object val, ValueOptions vo)
		{
			if (vo.Error) 
			{ 
				ChangeState(VcaConfigStateEnum.BRITETEC_STATE_ERROR);
			}
			else
			{
				m_viprocId = Convert.ToUInt32(val);
				ChangeState(VcaConfigStateEnum.BRITETEC_STATE_READY);
			}
		}

		/// <summary>
		/// Control errors are logged and give "", the same as having no control.
		/// </summary>
		public string GetOption(string Option)
		{
            try
            {
			    return (m_config != null) ? m_config.GetOption(Option) : "";
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingCategory.Error, "VCA: Failed to get Option " + e.Source + ": " + e.Message);
            }
            return "";
		}

		public void SetOption(string Option, string Value)
		{
            try
            {
                if (m_config != null)
                {
                    m_config.SetOption(Option, Value);
                }
            }
            catch (Exception e)
            {
                CmLog.Log(LoggingCategory.Error, "VCA: Failed to set Option " + e.Source + ": " + e.Message);
            }
		}

		/// <summary>
		/// UNINITIALIZED is reported before teardown, and a second call only repeats the event.
		/// </summary>
		public void Uninitialize()
		{
			ChangeState(VcaConfigStateEnum.BRITETEC_STATE_UNINITIALIZED);
			if (m_config != null)
			{
				m_config.Disconnect();
				m_config.Dispose();
				m_config = null;
			}
		}

		public void PushMetadata(byte[] rtppacket)
		{
			if (m_config != null)
			{
				m_config.PushMetadata(rtppacket);
			}
		}

		#endregion

		public SimpleVcaConfig(Control parent, Camera cam)
		{
			m_parent = parent;
			m_camera = cam;
		}
	}
}
