/*
 * Registers a "snapshotview" layout element and drives a video control of type T from page
 * attributes, getters and setters. The constructor creates T and initializes it with the monitor
 * encoder from settings. Afterwards each SetAttribute call parses one string value onto a property
 * of the control. Reset fills in a default stream, LoadValues may auto-connect, and Freeze and
 * Dispose are passed on to the control. The two generic arguments give the desktop and web
 * variants.
 */
using System.Globalization;
using System.Text;

using PhotonFlowLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class DynSnapshotViewBase<T> : DynControl<T> where T:  class, IDynSnapshotViewControl, new()
	{
		/// <summary>
		/// Static in a generic class, so each closed type T keeps its own ClassInfo, built lazily
		/// on first access.
		/// </summary>
		private static ClassInfo m_classInfo;

		public const string name = "snapshotview";

		public override ClassInfo ClassInfo
		{
			get
			{
				if (m_classInfo == null)
				{
					m_classInfo = new ClassInfo();
					m_classInfo.SetName(name);
					m_classInfo.SetProperties(DCProperties.UserPrivileges);
					// Whatever T is, these factories always create the concrete desktop and web
					// subclasses.
					m_classInfo.createControl = CreateDynControl;
					m_classInfo.createWebControl = CreateWebDynControl;
				}
				return m_classInfo;
			}
		}

		/// <summary>
		/// ClassInfo.CreateControlDelegate
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			return new FormsDynSnapshotView();
		}
		/// <summary>
		/// ClassInfo.CreateControlDelegate
		/// </summary>
		public static IDynControl CreateWebDynControl(Attributes a)
		{
			return new WebDynSnapshotView();
		}

		public DynSnapshotViewBase()
		{
			m_control = new T();
			DControl.Initialize(Settings.Settings.MonitorEncoder, this, true);
			// This call goes through the override below; the key matches no case, so only the base
			// class stores it.
			SetAttribute(DynControls.Protectedenabled, "false");
		}

		public T DControl
		{
			get
			{
				return m_control;
			}
		}

		public override void FinishControlCreation()
		{
			base.FinishControlCreation();
			this.DControl.ParentDynControl = this;
		}

		public override void SetAttribute(string key, string val)
		{
			// The base class stores the raw string first. A value that fails to parse is then
			// ignored and leaves the control's property unchanged.
			base.SetAttribute(key, val);

			switch (key)
			{
				case DynControls.Width:
					{
						if (int.TryParse(val, out int width))
						{
							DControl.MaxWidth = width;
						}
						break;
					}
				case DynControls.HeightMargin:
					{
						if (WinUtil.TryGetSize(val, out int heightMargin))
						{
							DControl.HeightOffset = heightMargin;
						}
						break;
					}
				case DynControls.Height:
					{
						// Only the exact lowercase text "page" is matched; any other non-numeric
						// text leaves MaxHeight as it was.
						if (val ==  "page")
						{
							DControl.MaxHeight = -1000;
						}
						else if (int.TryParse(val, out int height))
						{
							DControl.MaxHeight = height;
						}
						break;
					}
				case DynControls.PauseVCA:
					if (DControl.LiveVideo != null && bool.TryParse(val, out bool pause))
					{
						DControl.LiveVideo.FreezeWithVCA = pause;
					}
					break;
				case DynControls.Mode:
					// The mode is read as hexadecimal, so "1F" gives 31 before the cast to the
					// display-mode flags.
					if (uint.TryParse(val, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint mode))
					{
						if (DControl.Vca != null)
						{
							DControl.Vca.VcaDisplayModes = (VcaDisplayModesEnum)mode;
						}
					}
					break;
				case DynControls.Stream:
					if (int.TryParse(val, out int stream))
					{
						DControl.Stream = stream;
					}
					break;
				case DynControls.Autoconnect:
					if (bool.TryParse(val, out bool autoconnect))
					{
						DControl.Autoconnect = autoconnect;
					}
					break;
				case DynSnapshotViewAttributes.Encoder:
					if (int.TryParse(val, out int enc))
					{
						// Initializes the control again with the parsed encoder number, so this
						// overrides the settings encoder chosen in the constructor.
						DControl.Initialize((MonitorEncoder)enc, this, true);
					}
					break;
				case DynControls.TimeLine:
					if (bool.TryParse(val, out bool timeline))
					{
						DControl.TimeLine = timeline;
					}
					break;
				case DynSnapshotViewAttributes.FileRecording:
					if (bool.TryParse(val, out bool recording))
					{
						this.DControl.Recording = recording;
					}
					break;
				case DynSnapshotViewAttributes.StreamSelector:
					if (bool.TryParse(val, out bool streamSelector))
					{
						DControl.StreamSelector = streamSelector;
					}
					break;
				case DynControls.ShowPtzButton:
					if (bool.TryParse(val, out bool ptzButtonVisible))
					{
						DControl.PtzButton = ptzButtonVisible;
					}
					break;
				case DynSnapshotViewAttributes.VideoButtons:
					if (bool.TryParse(val, out bool videoButtons))
					{
						DControl.VideoButtonsEnabled = videoButtons;
					}
					break;
				case DynSnapshotViewAttributes.RefreshInterval:
					if (int.TryParse(val, out int refreshInterval))
					{
						// Refresh interval, overlay and image rotation apply only when the live
						// view is a SnapshotView; otherwise they are dropped.
						if (DControl.LiveVideo is SnapshotView)
						{
							(DControl.LiveVideo as SnapshotView).RefreshInterval = refreshInterval;
						}
					}
					break;
				case DynSnapshotViewAttributes.Overlay:
					{
						if (DControl.LiveVideo is SnapshotView)
						{
							(DControl.LiveVideo as SnapshotView).OverlaySchema = OverlaySchema.Parse(val);
						}
						break;
					}
				case DynSnapshotViewAttributes.RotateImage:
					{
						if (DControl.LiveVideo is SnapshotView)
						{
							(DControl.LiveVideo as SnapshotView).RotateImageAngle = GuardedConvert.ToFloat(val);
						}
						break;
					}
				case DynSnapshotViewAttributes.RotateOverlay:
					{
						if (int.TryParse(val, out int angle))
						{
							// The overlay rotation needs an overlay schema already parsed, so the
							// Overlay attribute must be applied before RotateOverlay or the angle
							// is lost.
							if (DControl.LiveVideo is SnapshotView && ((DControl.LiveVideo as SnapshotView).OverlaySchema != null))
							{
								(DControl.LiveVideo as SnapshotView).OverlaySchema.Rotate = angle;
							}
						}
						break;
					}
			}
		}

		public override object Get(string key)
		{
			if (DControl != null)
			{
				if (key == DynSnapshotViewGetters.VCAConfig)
				{
					return DControl.VCAConfig;
				}
				else if (key == DynSnapshotViewGetters.Device)
				{
					return DControl.GetDevice();
				}
				else if (key == DynSnapshotViewGetters.LiveVideo)
				{
					return DControl.LiveVideo;
				}
			}
			// Keys not handled here, and every key when the control is null, fall through to the
			// base class.
			return base.Get(key);
		}

		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			DControl.SetValue(id, val, vo);
			SetState(ControlState.Loaded);
		}

		public override void Set(string key, object val)
		{
			// Unknown keys and a URL value that is not a Url are ignored without reaching the base
			// class.
			if (key == DynSnapshotViewSetters.URL)
			{
				if (val is Url)
				{
					DControl.Url = (Url)val;
				}
			}
			else if (key == DynSnapshotViewSetters.Connect)
			{
				DControl.Connect();
			}
			else if (key == DynSnapshotViewSetters.Disconnect)
			{
				DControl.Disconnect();
			}
			else if (key == DynSnapshotViewSetters.Config)
			{
				// The key itself is passed on as the value id.
				DControl.SetValue(key, val);
			}
		}

		private bool m_videoSizeInitialized = false;
		public override void Reset()
		{
			var monitorEncoderStream = Settings.Settings.MonitorEncoderStream;
			// A stream of -1 is taken as unselected; for example, with -1 and a settings stream of
			// 2, the control switches to stream 2 and shows the selector. A settings stream of 0
			// leaves -1 in place.
			if ((DControl.Stream == -1) && (monitorEncoderStream >= 1))
			{
				DControl.Stream = monitorEncoderStream;
				DControl.StreamSelector = true;
			}

			// Video buttons are configured before the control and then the base are reset.
			DControl.ConfigureVideoButtons();
			DControl.Reset();
			base.Reset();
			m_videoSizeInitialized = true;
		}

		public override void LoadValues()
		{
			// Connecting happens here only when Autoconnect was set; otherwise the Connect setter
			// starts it.
			if (DControl.Autoconnect)
			{
				DControl.Connect();
			}
			SetState(ControlState.Loaded);
		}

		public override void Freeze(bool on)
		{
			// Freezing goes to the base class first, then to the control.
			base.Freeze(on);
			DControl.Freeze(on);
		}

		public override void Dispose()
		{
			if (DControl != null)
			{
				DControl.Cleanup();
				base.Dispose();
			}
		}
	}
}
