/*
 * Edits one camera's calibration and location as a group of dynamic controls backed by a single
 * VcaConfiguration tag buffer, m_vcaConfiguration. LoadValues requests the calibration buffer, the
 * mounting list and, on PTZ devices, the profile preset list. AddValue clears each reply's pending
 * flag in m_loaded, and once no read is pending, InitGui and then SetValuesForRegistredControls
 * fill the controls. Edits return through OnValueChanged and Set into tags, and SaveValues writes
 * the whole buffer back. While unfrozen, a two-second timer re-reads the buffer and merges only
 * device-internal tags; PTZ profile changes go through LockManager before loading.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.Forms;
using Britetec.RcpPlus;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Properties;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.Util;
using Timer = System.Timers.Timer;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
	/// <summary>
	/// Slave controls are registered by key ("Tilt", "Elevation", "MountPosition", "X" and so on).
	/// Most methods look them up with GetSlave and route on the key string, so the control keys in
	/// the layout must match these literals exactly. The managed m_control is only a plain object.
	/// </summary>
	public class Positioning : DynControlManager<object>
    {
        public class ConfProfileAlgoPresetNameListVC
        {
            public void Reset()
            {
                ProfileAlgoPresetNameList.Reset();
            }

            public ByteValueContainer ProfileAlgoPresetNameList = new ByteValueContainer();
        }

        /// <summary>
        /// Holds the coordinate system choice in Tag (0 not set, 1 Cartesian, 2 WGS 84, written by
        /// InitGui and SetLocationCoordinatesFromVZ) and the three coordinates as invariant-culture
        /// strings. Control_Enter and Control_Leave swap the coordinate image only while Tag is
        /// above 0.
        /// </summary>
        public class ConfCameraPositionVC
        {
			public void Reset()
			{
				Tag.Reset();
				X.Reset();
				Y.Reset();
				Z.Reset();
			}

			public ByteValueContainer Tag = new ByteValueContainer();
			public StringValueContainer X = new StringValueContainer();
			public StringValueContainer Y = new StringValueContainer();
			public StringValueContainer Z = new StringValueContainer();
		}

		/// <summary>
		/// Value IDs of the four device reads this control tracks. They are the keys of m_loaded
		/// and are compared with incoming IDs after RcppUtil normalisation, so they must match the
		/// form those helpers return.
		/// </summary>
		const string NumberOfViprocConfigs = "rcpp:0A3C0830n0";
		const string CameraCalibration = "rcpp:0C340C30n0";
		const string PredefinedMountingList = "rcpp:0C761030n0";
		const string GetProfileAlgoPresetNameList = "rcpp:0C6C0C30n0";

		/// <summary>
		/// Tag IDs passed straight to GetTag and InsertTag. ConfiguredFocalLengthTag holds the
		/// focal length written by Set("Focal"); InternalFocalLengthTag is the one reported as
		/// "FocalInternal". CalibValuesByGlobalFlag is the Id bit that GetValue("UseGlobal") reads
		/// and that the UseGlobal and Reset handlers set or clear.
		/// </summary>
		const uint ConfiguredFocalLengthTag = 4130;
		const uint InternalFocalLengthTag = 4194;
		const uint CalibValuesByGlobalFlag = 0x2000;


        bool[] m_mpPTZEnabled = new bool[3];
        List<string> domeprofilenames = new List<string>();
		/// <summary>
		/// Rebuilt by SetControlsVisible with the calibration controls that Update refreshes from
		/// the buffer. On PTZ devices only Tilt, Roll and Focal can enter it.
		/// </summary>
		List<IDynControl> updateControls = new List<IDynControl>();

		ConfCameraPositionVC m_confCameraPositionVC = new ConfCameraPositionVC();
		/// <summary>
		/// Parsed reply of the preset name list read, which LoadValues() requests only on PTZ
		/// devices. InitGui builds the profile choices from its Items and SetDomeProfile validates
		/// a chosen number against them, so it stays null until that reply arrives.
		/// </summary>
		private ConfProfileAlgoNameList m_confProfileAlgoPresetNameList = null;
		ByteValueContainer OrientationCalibration = new ByteValueContainer();
		/// <summary>
		/// Elevation used when global values apply, kept as an invariant-culture string. It comes
		/// from the GlobalElevation tag, or in profile 0 from the Surrounding tag or "0", and is
		/// left unchanged in a profile without a GlobalElevation tag. LoadValues() releases a PTZ
		/// profile lock while this is still empty.
		/// </summary>
		private string m_globalElevation = "";
		/// <summary>
		/// Raw mounting list, ';'-separated entries of the form Name_tilt. It is reset before every
		/// load and on a mounting-list read error; with fewer than two entries the MountPosition
		/// control is hidden and disabled.
		/// </summary>
		private StringValueContainer m_mountpositions = new StringValueContainer();
		/// <summary>
		/// Current calibration profile: 0 is global, and values 1 to 239 are written into byte 3 of
		/// read requests and replies. LockProfile, UnLockProfile and InitGui change it; Reset does
		/// not.
		/// </summary>
		byte m_profile = 0;

		/// <summary>
		/// Decides whether tabs 1 and 2 are enabled in EnableMountPositionControls. InitGui sets it
		/// on PTZ devices to whether at least one object-based preset profile is listed.
		/// </summary>
		private bool m_showSketch = true;
		/// <summary>
		/// Key of the control the user last changed. SetValuesForRegistredControls resets that
		/// control with the others but does not refill it. Only Reset clears this key.
		/// </summary>
		private string m_ignorekey = "";
		private string errorstring = "";

		private bool m_isPanoramic = false;
		/// <summary>
		/// Read from the device's calibration dependencies in Load. When true, calibration,
		/// mounting and location controls are kept disabled throughout the refresh methods.
		/// </summary>
		private bool m_dependent = false;
		private DynIndexTabControl m_tabcontrol = null;

		/// <summary>
		/// Created on the first unfreeze with a 2000 ms interval. It is started on unfreeze and
		/// stopped on freeze, and drives LoadTimer_Tick.
		/// </summary>
		private System.Timers.Timer m_loadtimer = null;
		/// <summary>
		/// When set, the next timer tick clears it and skips that round's reload.
		/// </summary>
		private bool m_viprocConfigChanged = false;

		bool isvalid = true;

		/// <summary>
		/// Pending-read bookkeeping: false means a read for that key is outstanding, true means it
		/// arrived or was never requested. LoadValues sets entries to false, AddValue and RWError
		/// set them back, and CheckLoadFinished reports completion only when all are true. Starting
		/// with every entry true lets the first LoadValues(byte) pass its duplicate-request guard.
		/// </summary>
		private Dictionary<string, bool> m_loaded = new Dictionary<string, bool>() { { CameraCalibration, true }, { PredefinedMountingList, true }, { NumberOfViprocConfigs, true }, { GetProfileAlgoPresetNameList, true } };
		VcaConfiguration m_vcaConfiguration = null;
		public const string ConfigID = "VCAconfig";
        /// <summary>
        /// Translated once per instance and used both for the device's incomplete-calibration error
        /// and as the fallback text in updateError.
        /// </summary>
        string calibrationIncomplete = tr("Calibration information is incomplete.");

		/// <summary>
		/// Read timeout in milliseconds for PTZ devices, used in place of the 7000 ms default in
		/// LoadValues(byte).
		/// </summary>
		const int extendedTimeout = 30000;

		/// <summary>
		/// Internal tags taken from the last timer read. UpdateInternalValues compares a new set
		/// against it to skip reinserting an unchanged one.
		/// </summary>
		List<VcaConfigTag> m_lasttags = null;

		public override ClassInfo ClassInfo
		{
			get
			{
				return GetClassInfo();
			}
		}

		public Positioning()
		{
			Log("Positioning: Positioning()");
			m_control = new object();
		}

		/// <summary>
		/// Returns the first target camera of the parent resource view, or null when that target is
		/// not a Camera. Many methods dereference Camera.Device without a null check and so require
		/// a camera to be selected.
		/// </summary>
		public Camera Camera
		{
			get
			{
				return Info.IDynParentControl.IResourceView.Targets.Cameras.FirstOrDefault() as Camera;
			}
		}

		static void Log(string msg)
		{
			CmLog.Log(LoggingCategory.VCA, msg);
		}

		static ClassInfo m_classInfo = null;

		/// <summary>
		/// Factory stored in ClassInfo.createControl; the attributes are not read.
		/// </summary>
		public static IDynControl CreateDynControl(Attributes a)
		{
			Log("Positioning: CreateDynControl()");
			Positioning vm = new Positioning();
			return vm;
		}

        /// <summary>
        /// Order matters: Control_Enter and Control_Leave use the position in these arrays as an
        /// image index. Only the first three calibration entries (Tilt, Roll, Elevation) map to
        /// ImageMount images.
        /// </summary>
        readonly static string[] calibrationParameterArray = new string[] { "Tilt", "Roll", "Elevation", "Focal" };

		readonly static string[] locationParameterArray = new string[] { "X", "Y", "Z", "Pan" };

        readonly static HashSet<string> calibrationParameter = new HashSet<string>(calibrationParameterArray);

		readonly static HashSet<string> locationParameter = new HashSet<string>(locationParameterArray);

        readonly static HashSet<string> resetButton = new HashSet<string>(new [] { "Reset" });

		/// <summary>
		/// Shows the illustration for the focused field. Tilt, Roll or Elevation select ImageMount
		/// images 0 to 2; while a coordinate system is chosen, X, Y, Z or Pan select
		/// ImageCoordinateSystem images 0 to 3. Example: focusing Elevation sets
		/// ImageMount.ImageIndex to 2. Focal matches neither loop and changes nothing.
		/// </summary>
		private void Control_Enter(object sender, EventArgs e)
		{
			ImageButton ib = GetSlave("ImageMount").Control as ImageButton;
			for (int i = 0; i < 3; i++)
			{
				if (GetSlave(calibrationParameterArray[i]).Control == sender)
				{
					ib.ImageIndex = i;
					return;
				}
			}
			if (m_confCameraPositionVC.Tag.Value > 0)
			{
				ImageButton ics = GetSlave("ImageCoordinateSystem").Control as ImageButton;
				for (int i = 0; i < locationParameterArray.Length; i++)
				{
					if (GetSlave(locationParameterArray[i]).Control == sender)
					{
						ics.ImageIndex = i;
						return;
					}
				}
			}
		}
		/// <summary>
		/// Reverses Control_Enter with the same matching: a calibration field sets ImageMount to
		/// image 3, and a location field, while a coordinate system is set, sets
		/// ImageCoordinateSystem to image 4.
		/// </summary>
		private void Control_Leave(object sender, EventArgs e)
		{
			ImageButton ib = GetSlave("ImageMount").Control as ImageButton;
			for (int i = 0; i < 3; i++)
			{
				if (GetSlave(calibrationParameterArray[i]).Control == sender)
				{
					ib.ImageIndex = 3;
					return;
				}
			}
			if (m_confCameraPositionVC.Tag.Value > 0)
			{
				ImageButton ics = GetSlave("ImageCoordinateSystem").Control as ImageButton;
				for (int i = 0; i < locationParameterArray.Length; i++)
				{
					if (GetSlave(locationParameterArray[i]).Control == sender)
					{
						ics.ImageIndex = 4;
						return;
					}
				}
			}
		}
		public override bool IsValidData()
		{
			return isvalid;
		}

		/// <summary>
		/// Registering the CoordinateSystem control first calls SetDomeProfile(0), which resets
		/// state, releases any profile lock and starts a global load. Calibration and location
		/// controls get Enter and Leave handlers after base registration so the illustrations
		/// follow focus. DeregisterControl removes the same handlers so that a control registered
		/// again does not fire them twice.
		/// </summary>
		public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			if (key == "CoordinateSystem")
			{
				SetDomeProfile(0);
			}
			base.RegisterControl(iDynControl, attibuteName, key);
			if (iDynControl != null && iDynControl.Control != null)
			{
				if (calibrationParameter.Contains(key) || locationParameter.Contains(key))
				{
					iDynControl.Control.Enter += Control_Enter;
					iDynControl.Control.Leave += Control_Leave;
				}
			}
		}

		public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			base.DeregisterControl(iDynControl, attibuteName, key);
			if (iDynControl != null && iDynControl.Control != null)
			{
				if (calibrationParameter.Contains(key) || locationParameter.Contains(key))
				{
					iDynControl.Control.Enter -= Control_Enter;
					iDynControl.Control.Leave -= Control_Leave;
				}
			}
		}

		/// <summary>
		/// Maps each distinct error byte of the device's ErrorDescription tag to one translated
		/// sentence, separated by spaces. An unlisted byte appends its hex value, e.g. 0x2a gives
		/// "Unknown error: : 2a". With no such tag the result is empty, which updateError treats as
		/// "no device error".
		/// </summary>
		string getErrorString(VcaConfiguration config)
		{
			CalibCameraErrorDescription errorTag = (CalibCameraErrorDescription)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.ErrorDescription);

			StringBuilder sb = new StringBuilder();
			if (errorTag != null)
			{
				List<byte> errortags = errorTag.ErrorTags().Distinct().ToList();
				foreach (byte e in errortags)
				{
					if (sb.Length > 0)
						sb.Append(" ");
					switch (e)
					{
						case (byte)CalibCameraErrorDescription.Errors.OutOfRange:
							sb.Append(tr("Calibration values are out of range."));
							break;
						case (byte)CalibCameraErrorDescription.Errors.Inconsistent:
							sb.Append(tr("Calibration values are inconsistent."));
							break;
						case (byte)CalibCameraErrorDescription.Errors.CalibrationIncomplete:
							sb.Append(calibrationIncomplete);
							break;
						case (byte)CalibCameraErrorDescription.Errors.UnsuitableInformation:
							sb.Append(tr("Information is not suitable for calibration."));
							break;
						case (byte)CalibCameraErrorDescription.Errors.InternalError:
							sb.Append(tr("Internal error."));
							break;
						default:
							sb.Append(tr("Unknown error:"));
							sb.Append(" : ");
							sb.Append(e.ToString("x"));
							break;
					}
					sb.Append(" ");
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Writes the calibration error text into the Error control. A global moving-platform
		/// configuration (MovingPlatform tag present and low Id byte 0) only has its height
		/// checked. Every other configuration combines the device's own error text with
		/// completeness and range checks on focal length, elevation, roll and tilt.
		/// </summary>
		void updateError(VcaConfiguration config, IDynControl iDynControl)
		{
			CalibCameraSurrounding locationConfigTag = (CalibCameraSurrounding)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
			CalibCameraMovingPlatformOrientation movingPlatform = (CalibCameraMovingPlatformOrientation)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
			if (movingPlatform != null && (config.Id & 0xFF) == 0)
			{
				errorstring = "";
				// In this branch any elevation that is not Configured, including a missing
				// Surrounding tag, yields the height message.
				if (locationConfigTag == null || locationConfigTag.ElevationInfo != CalibCameraSurrounding.SourceInfo.Configured || locationConfigTag.ElevationInfo == CalibCameraSurrounding.SourceInfo.Default)
				{
					errorstring = tr("Invalid height for VCA calibration. Enter a value in the range from 0.1m to 1000m.");
				}
				iDynControl.Reset();
				iDynControl.AddValue(null, errorstring);
			}
			else
			{
				CalibCameraOrientation orientationConfigTag = (CalibCameraOrientation)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
				CalibCameraFocalLength focusInfo = (CalibCameraFocalLength)config.GetTag(ConfiguredFocalLengthTag);
				CalibCameraCalibrationElements calibrationError = (CalibCameraCalibrationElements)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.CalibrationElements);

				errorstring = getErrorString(config);

				// The configured focal length takes precedence; the internal one is used only when
				// no configured tag exists.
				if (focusInfo == null)
					focusInfo = (CalibCameraFocalLength)config.GetTag(InternalFocalLengthTag);

				bool focusincomplete = focusInfo == null || focusInfo.Info == CalibCameraFocalLength.SourceInfo.Reset;
				bool elevationincomplete = locationConfigTag == null || locationConfigTag.ElevationInfo == CalibCameraSurrounding.SourceInfo.Reset;
				bool rollincomplete = orientationConfigTag == null || orientationConfigTag.RollAngleInfo == CalibCameraOrientation.SourceInfo.Reset;
				bool tiltincomplete = orientationConfigTag == null || orientationConfigTag.TiltAngleInfo == CalibCameraOrientation.SourceInfo.Reset;

				IDynControl iDynMountPosition = this.GetSlave("MountPosition");
				// Missing values take priority: the incomplete message is used only when the
				// device reported no error text. The range checks below run only when all four
				// values are present.
				if ((focusincomplete | rollincomplete | tiltincomplete | elevationincomplete))
				{
					if (errorstring == "")
						errorstring = calibrationIncomplete;
				}
				else if (m_isPanoramic && iDynMountPosition.ValueString == "270")
				{
					if (errorstring.Length > 0)
						errorstring += " ";
					errorstring += tr("Invalid mounting position for VCA calibration.");
				}
				else
				{
					// The checks stop at the first failure through the goto: tilt 0 to 90°, roll
					// -45 to 45°, elevation above 0 up to 1000, focal length above 0 up to 32767.
					// Example: tilt 95 with roll 60 reports only the tilt message.
					if (!tiltincomplete)
					{
						if ((orientationConfigTag.TiltAngle < 0) || (orientationConfigTag.TiltAngle > 90))
						{
							if (errorstring.Length > 0)
								errorstring += " ";
							errorstring += tr("Invalid tilt angle for VCA calibration. Enter a value in the range from 0° to 90°.");
							goto CheckUpdateErr;
						}
					}
					if (!rollincomplete)
					{
						if ((orientationConfigTag.RollAngle < -45) || (orientationConfigTag.RollAngle > 45))
						{
							if (errorstring.Length > 0)
								errorstring += " ";
							errorstring += tr("Invalid roll angle for VCA calibration. Enter a value in the range from -45° to 45°.");
							goto CheckUpdateErr;
						}
					}
					if (!elevationincomplete)
					{
						if ((locationConfigTag.Elevation <= 0) || (locationConfigTag.Elevation > 1000))
						{
							if (errorstring.Length > 0)
								errorstring += " ";
							errorstring += tr("Invalid height for VCA calibration. Enter a value in the range from 0.1m to 1000m.");
							goto CheckUpdateErr;
						}
					}
					if (!focusincomplete)
					{
						if ((focusInfo.FocalLength <= 0) || (focusInfo.FocalLength > 32767))
						{
							if (errorstring.Length > 0)
								errorstring += " ";
							errorstring += tr("Invalid focal length for VCA calibration. Enter a value in the range from 1mm to 32767mm.");
						}
					}
				}
				CheckUpdateErr:

				iDynControl.Reset();
				iDynControl.AddValue(null, errorstring);
			}
		}

		/// <summary>
		/// Fills every registered control from a configuration buffer. It is called after InitGui
		/// has set m_confCameraPositionVC, because the CoordinateSystem and location fields read
		/// that state. A null buffer does nothing.
		/// </summary>
		private void SetValuesForRegistredControls(byte[] vcaconfig)
		{
			if (vcaconfig == null)
				return;

			Log("2Positioning SetValuesForRegistredControls()");

			VcaConfiguration config = new VcaConfiguration(vcaconfig);

			VcaConfigTag currentTag = config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
			CalibCameraMovingPlatformOrientation movingPlatform = (CalibCameraMovingPlatformOrientation)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
			CalibCameraSurrounding locationConfigTag = (CalibCameraSurrounding)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
			CalibCameraGlobalElevation globalConfigTag = (CalibCameraGlobalElevation)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.GlobalElevation);
			CalibCameraFocalLength focusInfo = (CalibCameraFocalLength)config.GetTag(InternalFocalLengthTag);
			CalibCameraOrientation orientationConfigTag = (CalibCameraOrientation)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
			CalibCameraErrorDescription errorTags = (CalibCameraErrorDescription)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.ErrorDescription);


			// The GlobalElevation tag wins; otherwise profile 0 uses its own Surrounding elevation
			// or "0". A profile without that tag keeps the earlier value.
			if (globalConfigTag != null)
			{
				m_globalElevation = globalConfigTag.Elevation.ToString(CultureInfo.InvariantCulture);
			}
			else if (m_profile == 0)
			{
				if (locationConfigTag != null)
					m_globalElevation = locationConfigTag.Elevation.ToString(CultureInfo.InvariantCulture);
				else
					m_globalElevation = "0";
			}

			foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
			{
				IDynControl c = kvp.Value;

				string key = GetKey(c);
				// The DomeVcaProfiles control keeps the value map and selection set in InitGui.
				if (key != "DomeVcaProfiles")
					c.Reset();

				if (key == m_ignorekey)
					continue;

				// Keys starting with "Image" are illustrations that are never editable.
				if (key.StartsWith("Image"))
				{
					c.AlwaysDisabled = true;
				}
				else if (key == "Error")
				{
					updateError(config, c);
				}
				else if (key == "Description")
				{
					c.Visible = false;
				}
				else if (key == "MountPosition")
				{
					// Builds the value map from the mounting list. Example: "Ceiling_0;Wall_90"
					// gives "0=Ceiling|90=Wall" with translated names, and a tilt of "XXX" becomes
					// -1. Names other than the six listed are shown untranslated.
					string deviceMountPositions = m_mountpositions.Value;
					string[] mountPositionParts = deviceMountPositions.Split(';');
					StringBuilder sb = new StringBuilder();
					HashSet<int> mounttilts = new HashSet<int>();
					int cnt = 0;
					// Fewer than two entries, or an empty second entry such as "Ceiling_0;", hides
					// and disables the control.
					bool disableCtrl = mountPositionParts.Length < 2 || mountPositionParts[1].Length == 0;
					c.AlwaysDisabled = disableCtrl;
					c.Visible = !disableCtrl;
					foreach (string str in mountPositionParts)
					{
						if (str.Length != 0)
						{
							string[] parts = str.Split('_');

							int tilt = -1;
							if (parts[1] != "XXX")
								int.TryParse(parts[1], out tilt);
							mounttilts.Add(tilt);

							if (sb.Length > 0)
								sb.Append("|");
							sb.Append(tilt.ToString(CultureInfo.InvariantCulture));
							sb.Append("=");
							cnt++;
							switch (parts[0])
							{
								case "Ceiling":
									sb.Append(tr("Ceiling"));
									break;
								case "Wall":
									sb.Append(tr("Wall"));
									break;
								case "Corner":
									sb.Append(tr("Corner"));
									break;
								case "Floor":
									sb.Append(tr("Floor"));
									break;
								case "Custom":
									sb.Append(tr("Custom"));
									break;
								case "Standard":
									sb.Append(tr("Standard"));
									break;
								default:
									sb.Append(parts[0]);
									break;
							}
						}
					}

					c.SetAttribute("valuemap", sb.ToString());
					int val = 0;
					// A PTZ moving platform always selects 0. Otherwise the selection is -1 unless
					// roll rounds to 0 and the integer tilt, wrapped into 0 to 359, is one of the
					// listed tilts. Example: tilt -90 becomes 270 and selects a 270 entry if
					// present.
					if (movingPlatform != null && Camera.Device.IsPTZCamera)
					{
						val = 0;
					}
					else
					{
						val = -1;
						if (orientationConfigTag != null && Math.Round(orientationConfigTag.RollAngle, 2) == 0d)
						{
							var tliti = (int)orientationConfigTag.TiltAngle;
							if (tliti < 0)
								tliti = 360 + tliti;
							if (mounttilts.Contains(tliti))
							{
								val = tliti;
							}
						}
					}
                    // This overrides the AlwaysDisabled value set from disableCtrl above;
                    // visibility still follows disableCtrl.
                    c.AlwaysDisabled = m_dependent;
                    c.ValueString = val.ToString();
					if (m_profile == 0)
						this.EnableMountPositionControls();
				}
				else if (key == "CoordinateSystem")
				{
					// The stored Tag chooses the entry, then the coordinate limits, image and
					// labels are applied for it.
					StringBuilder sb = new StringBuilder();
					sb.Append(tr("0=Not set"));
					sb.Append("|");
					sb.Append(tr("1=Cartesian"));
					sb.Append("|");
					sb.Append(tr("2=WGS 84"));
					c.SetAttribute("valuemap", sb.ToString());
					c.ValueString = m_confCameraPositionVC.Tag.Value.ToString();
					c.AlwaysDisabled = m_dependent;
					SetLocationCoordinatesFromVZ();
					EnableLocationControls();
				}
				else if (key == "DomeVcaProfiles")
				{
					c.Visible = this.Camera.Device.IsPTZCamera;
				}
				else if (key == "Load" || key == "Save")
				{
					c.Visible = Settings.Settings.ExpertMode;
				}
				else if (!(c is DynButton) && key != "X" && key != "Y" && key != "Z" && key != "Pan")
				{
					c.ValueString = GetValue(key);
				}

			}

		    string domeprofilenumbers = string.Empty;
		    foreach (var kvp in m_registeredControlsByKey)
		    {
		        if (kvp.Key == "UseGlobal")
		        {
		            kvp.Value.SetAttribute("label", tr("Use global"));
		        }
		    }

		    foreach (var kvp in m_registeredControlsByKey)
		    {
		        var c = kvp.Value;
		        var key = GetKey(c);
		        if (this.m_confCameraPositionVC.Tag.Value != 0)
		        {
		            if (key == "X" || key == "Y" || key == "Z" || key == "Pan")
		            {
		                c.ValueString = this.GetValue(key);
		            }
		        }
		    }

		    // Visibility and the global-value handling run last because EnableUseGlobal may
		    // overwrite the Elevation and parameter controls filled above.
		    this.SetControlsVisible(currentTag, focusInfo, movingPlatform);

		    bool globaluse = (config.Id & CalibValuesByGlobalFlag) != 0;
            EnableUseGlobal(globaluse);
        }

		/// <summary>
		/// Recomputes visibility for UseGlobal, Reset and Reload buttons and the calibration
		/// fields, and rebuilds updateControls. Non-PTZ devices and non-global profiles count as
		/// ptzprofile here.
		/// </summary>
		void SetControlsVisible(VcaConfigTag sensinfo, CalibCameraFocalLength focusinfo, VcaConfigTag moveinfo)
		{
			updateControls.Clear();
			foreach (KeyValuePair<string, IDynControl> kvp in m_registeredControlsByKey)
			{
				IDynControl c = kvp.Value;
				string key = GetKey(c);

				bool ptzprofile = !this.Camera.Device.IsPTZCamera || m_profile != 0;

				if (key.StartsWith("UseGlobal"))
				{
					c.Visible = m_profile != 0;
				}
				else if (key.StartsWith("Reload"))
				{
					IDynControl iDynMountPosition = GetSlave("MountPosition");

					bool visble = false;
					// Reload buttons are considered only for ptzprofile or the "-1" mount
					// position; Remove(0, 6) strips "Reload" to find the field the button copies
					// into.
					if (ptzprofile || (iDynMountPosition != null && iDynMountPosition.ValueString == "-1"))
					{
						IDynControl iDynDynControl = GetSlave((key).Remove(0,6));

						if (key == "ReloadFocal")
						{
							// The focal button needs a visible Focal field, no panoramic mounting
							// and internal focal info above Default. Roll needs a SensorInfo tag;
							// Tilt and Elevation accept SensorInfo or, on PTZ devices, a
							// MovingPlatform tag.
							visble = iDynDynControl.Visible && !m_isPanoramic && (focusinfo != null && ((int)focusinfo.Info) > (int)CalibCameraFocalLength.SourceInfo.Default);
						}
						else if (key == "ReloadRoll")
						{
							visble = iDynDynControl.Visible && sensinfo != null;
						}
						else
						{
							visble = iDynDynControl.Visible && (sensinfo != null || (moveinfo != null && Camera.Device.IsPTZCamera));
						}
					}
					c.Visible = visble;
				}
				else if (resetButton.Contains(key))
				{
					c.Visible = Settings.Settings.ExpertMode;
				}
				else if (calibrationParameter.Contains(key))
				{
					// On PTZ devices the fields are hidden in the global configuration (low Id
					// byte 0), except Elevation; only Tilt, Roll and Focal join updateControls. On
					// other devices the current visibility decides.
					bool visible = c.Visible;
					if (Camera.Device.IsPTZCamera)
					{
						visible = !Camera.Device.IsPTZCamera || ((m_vcaConfiguration.Id & 0xFF) != 0) || key == "Elevation";
						c.Visible = visible;
						if (key != "Tilt" && key != "Focal" && key != "Roll")
							visible = false;
					}
					if (visible)
						updateControls.Add(c);
					c.AlwaysDisabled = m_dependent;
				}
			}
		}
		/// <summary>
		/// Applies one user edit to m_vcaConfiguration and refreshes dependent controls. Drawing is
		/// suspended for the whole switch, and the finally block resumes it even on the early
		/// returns. The error text is refreshed afterwards unless the control is still loading or
		/// the case returned early.
		/// </summary>
		protected override void OnValueChanged(IDynControl iDynControl)
		{
			base.OnValueChanged(iDynControl);

			Suspend();
			try
			{
				string key = GetKey(iDynControl);

				Log("Positioning: OnValueChanged(" + key + ")");

				// Recorded before any refresh so that SetValuesForRegistredControls does not
				// refill the control just edited.
				m_ignorekey = key;

				string val = iDynControl.ValueString;

				string filename = "";
				switch (key)
				{
					// Read file and update Gui
					case "Load":
						// Replaces the whole configuration with a file's contents after checking
						// its Id against the device's. A read failure shows a message and leaves
						// the current configuration untouched.
						OpenFileDialog ofd = new OpenFileDialog();
						ofd.Filter = "configuration files (*.clb)|*.clb|All files (*.*)|*.*";
						if (ofd.ShowDialog() != DialogResult.OK)
							return;
						filename = ofd.FileName;

						byte[] newvcaconfig = null;
						try
						{
							using (FileStream filestream = new FileStream(filename, FileMode.Open))
							{
								newvcaconfig = new byte[filestream.Length];
								filestream.Read(newvcaconfig, 0, (int)filestream.Length);
								filestream.Close();
							}
						}
						catch (Exception ex)
						{
							DialogResult result = TopMostMessageBox.Show(tr("Loading of the calibration file failed.") + "\n" + ex.Message + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
							newvcaconfig = null;
							Logger.LogError("Load Calibration: " + ex.Message);
						}

						if (newvcaconfig != null)
						{
							try
							{
								// Check Id!
								VcaConfiguration vc = new VcaConfiguration(newvcaconfig);
								uint id = vc.Id;
								uint myid = m_vcaConfiguration.Id;
								// The file's top Id byte must be 0x80; anything else is rejected
								// as not a calibration file.
								if ((id >> 24) != 0x80)
								{
									DialogResult result = TopMostMessageBox.Show(tr("Loading of the calibration file failed.") + "\n" + tr("The selected file is no calibration file.") + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
									throw new Exception(myid.ToString("X") + ": Cannot load config id " + id.ToString("X") + "!");
								}
								// Bits 16 to 23 of the Id are compared as a version: example, file
								// 0x80030000 against device 0x80020000 gives 3 > 2 and is
								// rejected.
								if (((id >> 16) & 0xFF) > ((myid >> 16) & 0xFF))
								{
									DialogResult result = TopMostMessageBox.Show(tr("Loading of the calibration file failed.") + "\n" + tr("The device does not support the version of the calibration file.") + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
									throw new Exception(myid.ToString("X") + ": Cannot load config id " + id.ToString("X") + "!");
								}
								// When the current configuration has a MovingPlatform tag, the
								// file must have one too and both must be global or both profile,
								// judged by the low Id byte. Example: device profile 3 with a
								// global file carrying the tag shows "A profile calibration is
								// expected".
								if (m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform) != null)
								{
									bool myglobal = vc.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform) != null;
									bool loadglobal = (id & 0xFF) == 0;
									bool myprofile = (myid & 0xFF) == 0;
									if (!myglobal || loadglobal != myprofile)
									{
										if (!myglobal | myprofile)
										{
											DialogResult result = TopMostMessageBox.Show(tr("Loading of the calibration file failed.") + "\n" + tr("A global calibration is expected.") + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
										}
										else
										{
											DialogResult result = TopMostMessageBox.Show(tr("Loading of calibration failed.") + "\n" + tr("A profile calibration is expected.") + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Loaded"), MessageBoxButtons.OK, MessageBoxIcon.Error);
										}
										throw new Exception("Profile " + (id & 0xFF) + " cannot be loaded to Profile " + (myid & 0xFF) + "!");
									}
								}
								// Order matters: InitGui sets the coordinate state that
								// SetValuesForRegistredControls reads, and SetDisabledState(false)
								// then refreshes the controls again from the new buffer.
								byte[] nvc = newvcaconfig;
								m_vcaConfiguration = vc;

								InitGui(nvc);

								SetValuesForRegistredControls(nvc);
								SendEventValueReceived();

								SetDisabledState(false);
							}
							catch (Exception ex)
							{
								Logger.LogError("Load Calibration: " + ex.Message);
							}
						}
						break;

					// Read file from Gui and save to file system
					case "Save":
						// Writes the current buffer unchanged. The case returns, so the error text
						// is not refreshed.
						SaveFileDialog sfd = new SaveFileDialog();
						sfd.Filter = "configuration files (*.clb)|*.clb|All files (*.*)|*.*";
						sfd.FileName = "calib_config.clb";
						if (sfd.ShowDialog() != DialogResult.OK)
							return;
						filename = sfd.FileName;
						byte[] c = m_vcaConfiguration.Buffer;
						if (c != null && c.Length > 0)
						{
							try
							{
								using (FileStream filestream = new FileStream(filename, FileMode.Create))
								{
									filestream.Write(c, 0, c.Length);
									filestream.Close();
								}
							}
							catch (Exception ex)
							{
								TopMostMessageBox.Show(tr("Saving of the calibration file failed.") + "\n" + ex.Message + "\n" + tr("Click 'OK' to continue."), tr("Calibration File Cannot Be Saved"), MessageBoxButtons.OK, MessageBoxIcon.Error);
								Logger.LogError("Save Calibration: " + ex.Message);
							}
						}
						return;
					// Applies the mounting preset to the tags, then updates which fields are
					// shown. For panoramic mounting the device's ErrorDescription tag is removed
					// so updateError stops reporting it.
					case "MountPosition":
						SetMountPositionValues();
						this.EnableMountPositionControls();
						if (m_isPanoramic)
						{
							// remove error tag
							m_vcaConfiguration.RemoveTag(Tags.CalibCameraTags.CalibCameraTag.FullID.ErrorDescription);
						}

						VcaConfigTag movepos = m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
						CalibCameraFocalLength focalinfo = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(InternalFocalLengthTag);
						VcaConfigTag sensinfo = m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
						SetControlsVisible(sensinfo, focalinfo, movepos);
						break;

					// Selecting a dome profile reloads everything through SetDomeProfile, so this
					// edit is not marked as a change.
					case "DomeVcaProfiles":
						iDynControl.IsValueChanged = false;
						int i = 0;
						int.TryParse(val, out i);
						SetDomeProfile(i);
						return;

					// A new Position tag replaces the old one only when the coordinate system type
					// differs or none exists; the X, Y, Z and Pan fields are then zeroed and
					// relabelled.
					case "CoordinateSystem":
						CalibCameraPosition camPos = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
						int ii = 0;
						int.TryParse(val, out ii);

						CalibCameraPosition.CoordinateSystemType cst = (CalibCameraPosition.CoordinateSystemType)ii;
						if (camPos == null || cst != camPos.CoordinateSystem)
						{
							camPos = new CalibCameraPosition(cst);
							m_vcaConfiguration.InsertTag(camPos);
						}
						ResetLocationCoordinates();
						SetLocationCoordinatesFromVZ();
						EnableLocationControls();
						break;

					// Set Values for Reset button in Active VMD Gui
					case "Reset":
						// Marks elevation, tilt, roll and configured focal length as Reset, which
						// GetValue shows as empty and updateError treats as incomplete. A profile
						// switches to global values instead of clearing the Position tag.
						CalibCameraSurrounding locationConfigTag = (CalibCameraSurrounding)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
						if (locationConfigTag == null)
							locationConfigTag = new CalibCameraSurrounding();
						locationConfigTag.ElevationInfo = CalibCameraSurrounding.SourceInfo.Reset;
						m_vcaConfiguration.InsertTag(locationConfigTag);

						CalibCameraOrientation orientationConfigTag = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
						if (orientationConfigTag == null)
							orientationConfigTag = new CalibCameraOrientation();
						orientationConfigTag.RollAngleInfo = CalibCameraOrientation.SourceInfo.Reset;
						orientationConfigTag.TiltAngleInfo = CalibCameraOrientation.SourceInfo.Reset;
						m_vcaConfiguration.InsertTag(orientationConfigTag);

						CalibCameraFocalLength focusInfo = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(ConfiguredFocalLengthTag);
						if (focusInfo == null)
							focusInfo = new CalibCameraFocalLength();
						focusInfo.Info = CalibCameraFocalLength.SourceInfo.Reset;
						m_vcaConfiguration.InsertTag(focusInfo);

						if (m_profile > 0)
						{
							IDynControl ud = GetSlave("UseGlobal");
							ud.Reset();
							ud.AddValue(null, true.ToString());
							EnableUseGlobal(true);
							// Sets CalibValuesByGlobalFlag together with bit 31 of the Id.
							m_vcaConfiguration.Id |= 0x80002000;
						}
						else
						{
							CalibCameraPosition resetPos = new CalibCameraPosition(CalibCameraPosition.CoordinateSystemType.None);
							m_vcaConfiguration.InsertTag(resetPos);
						}

						string[] fieldstoreset = new[] { "Elevation", "Tilt", "Roll", "Focal" };
						foreach (string fn in fieldstoreset)
						{
							IDynControl rgc = GetSlave(fn);
							if (rgc != null)
							{
								rgc.Reset();
								rgc.AddValue(null, "");
							}
						}
						InitGui(m_vcaConfiguration.Buffer);
						break;


					// Setting ORs in 0x80002000; clearing ANDs with 0x80FFDFFF, which removes
					// CalibValuesByGlobalFlag and bits 24 to 30 while keeping bit 31.
					case "UseGlobal":
						bool boolval = false;
						bool.TryParse(val, out boolval);
						EnableUseGlobal(boolval);
						if (boolval)
						{
							m_vcaConfiguration.Id |= 0x80002000;
						}
						else
						{
							m_vcaConfiguration.Id &= 0x80FFDFFF;
						}
						break;

					// tilt angle internal and externally given
					case "ReloadTilt":
						{
							// Copies the internal tilt into the configured orientation, from
							// SensorInfo first and MovingPlatform second. Angles above 180 are
							// wrapped, e.g. 350 becomes -10. With neither tag nothing changes.
							float tilt = 0;
							bool tiltgiven = false;
							var sensorpos = (CalibCameraSensorOrientationInfo)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
							if (sensorpos != null)
							{
								tilt = sensorpos.TiltAngle;
								if (tilt > 180)
									tilt -= 360;
								tiltgiven = true;
							}
							else
							{
								CalibCameraMovingPlatformOrientation customedpos =
								    (CalibCameraMovingPlatformOrientation)
								        m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
								if (customedpos != null)
								{
									tilt = customedpos.TiltAngle;
									if (tilt > 180)
										tilt -= 360;
									tiltgiven = true;
								}
							}

							if (!tiltgiven)
								break;

							CalibCameraOrientation orientation =
							    (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
							if (orientation == null)
								orientation = new CalibCameraOrientation();
							orientation.TiltAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
							orientation.TiltAngle = tilt;
							m_vcaConfiguration.InsertTag(orientation);

							IDynControl rgc = GetSlave(key.Replace("Reload", ""));
							rgc.Reset();
							rgc.AddValue(null, tilt.ToString(CultureInfo.InvariantCulture));
						}
						break;

                    // sensorInfo is overtaking external configured values
                    // roll angel of sensorInfo is unknown and should be not taken 
                    // into concideration in controller board.
					case "ReloadRoll":
						{
							// SensorInfo supplies the roll with the same wrap as tilt; a
							// MovingPlatform tag alone gives roll 0.
							float roll = 0;
							bool rollgiven = false;
							var sensorpos = (CalibCameraSensorOrientationInfo)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
							if (sensorpos != null)
							{
								roll = sensorpos.RollAngle;
								if (roll > 180)
									roll -= 360;
								rollgiven = true;
							}
							else
							{
								CalibCameraMovingPlatformOrientation customedpos =
								    (CalibCameraMovingPlatformOrientation)
								        m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
								if (customedpos != null)
								{
									roll = 0;
									rollgiven = true;
								}
							}

							if (!rollgiven)
								break;

							CalibCameraOrientation orientation =
							    (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
							if (orientation == null)
								orientation = new CalibCameraOrientation();
							orientation.RollAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
							orientation.RollAngle = roll;
							m_vcaConfiguration.InsertTag(orientation);

							IDynControl rgc = GetSlave(key.Replace("Reload", ""));
							rgc.Reset();
							rgc.AddValue(null, roll.ToString(CultureInfo.InvariantCulture));
						}
						break;

					case "ReloadFocal":
						{
							// Copies the internal focal length into the configured tag unless the
							// internal one is missing or Reset.
							CalibCameraFocalLength focal =
							    (CalibCameraFocalLength)m_vcaConfiguration.GetTag(InternalFocalLengthTag);
							if (focal == null || focal.Info == CalibCameraFocalLength.SourceInfo.Reset)
								break;

							CalibCameraFocalLength focalextern = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(ConfiguredFocalLengthTag);
							if (focalextern == null)
								focalextern = new CalibCameraFocalLength();
							focalextern.Info = CalibCameraFocalLength.SourceInfo.Configured;
							focalextern.FocalLength = focal.FocalLength;
							m_vcaConfiguration.InsertTag(focalextern);

							IDynControl rgc = GetSlave(key.Replace("Reload", ""));
							rgc.Reset();
							rgc.AddValue(null, focalextern.FocalLength.ToString(CultureInfo.InvariantCulture));
						}
						break;

					default:
						// Plain value fields go straight into tags through Set.
						Set(key, val);
						break;
				}

				// During loading, programmatic updates are not counted as user changes.
				if (State != ControlState.Loading)
				{
					IsValueChanged = true;

					IDynControl errorControl = GetSlave("Error");
					updateError(m_vcaConfiguration, errorControl);
				}
			}
			finally
			{
				Resume();
			}
		}
		/// <summary>
		/// Returns display text for a key from the current tags. An empty string means the value is
		/// missing or marked Reset; Pan and the location keys fall back to "0". The "Internal" keys
		/// read SensorInfo first and MovingPlatform second, and a null configuration gives "".
		/// </summary>
		public string GetValue(string key)
		{
			if(m_vcaConfiguration == null)
				return "";
			switch (key)
			{
				case "Elevation":
					CalibCameraSurrounding surrounding = (CalibCameraSurrounding)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
					if (surrounding == null || surrounding.ElevationInfo == CalibCameraSurrounding.SourceInfo.Reset)
						return "";
					return surrounding.Elevation.ToString(CultureInfo.InvariantCulture);
				case "Roll":
					CalibCameraOrientation orientationR = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
					if (orientationR == null || orientationR.RollAngleInfo == CalibCameraOrientation.SourceInfo.Reset)
						return "";
					return orientationR.RollAngle.ToString(CultureInfo.InvariantCulture);
				case "Tilt":
					CalibCameraOrientation orientationT = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
					if (orientationT == null || orientationT.TiltAngleInfo == CalibCameraOrientation.SourceInfo.Reset)
						return "";
					return orientationT.TiltAngle.ToString(CultureInfo.InvariantCulture);
				case "RollInternal":
					CalibCameraSensorOrientationInfo sensorinfor = (CalibCameraSensorOrientationInfo)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
					if (sensorinfor != null)
						return sensorinfor.RollAngle.ToString(CultureInfo.InvariantCulture);
					else
					{
						CalibCameraMovingPlatformOrientation customedorientation = (CalibCameraMovingPlatformOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
						if (customedorientation != null)
							return "0";
					}
					return "";
				case "TiltInternal":
					CalibCameraSensorOrientationInfo sensorinft = (CalibCameraSensorOrientationInfo)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
					if (sensorinft != null)
						return sensorinft.TiltAngle.ToString(CultureInfo.InvariantCulture);
					else
					{
						CalibCameraMovingPlatformOrientation customedorientation = (CalibCameraMovingPlatformOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
						if (customedorientation != null)
							return customedorientation.TiltAngle.ToString(CultureInfo.InvariantCulture);
					}
					return "";
				case "Pan":
					CalibCameraOrientation orientationP = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
					if (orientationP != null)
						return Math.Round(orientationP.PanAngle, 2).ToString(CultureInfo.InvariantCulture);
					return "0";
				case "Focal":
					CalibCameraFocalLength focallength = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(ConfiguredFocalLengthTag);
					if (focallength == null || focallength.Info == CalibCameraFocalLength.SourceInfo.Reset)
						return "";
					return focallength.FocalLength.ToString(CultureInfo.InvariantCulture);
				case "FocalInternal":
					CalibCameraFocalLength focallengthsensorinfo = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(InternalFocalLengthTag);
					if (focallengthsensorinfo == null || focallengthsensorinfo.Info == CalibCameraFocalLength.SourceInfo.Reset)
						return "";
					return focallengthsensorinfo.FocalLength.ToString(CultureInfo.InvariantCulture);

				// The same fields serve both coordinate systems: Cartesian X, Y, Z, or WGS 84
				// Latitude, Longitude, Height. Any other type gives "0".
				case "X":
					CalibCameraPosition positionX = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
					if (positionX != null)
					{
						if (positionX.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
							return positionX.X.ToString(CultureInfo.InvariantCulture);
						else if (positionX.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
							return positionX.Latitude.ToString(CultureInfo.InvariantCulture);
						else
							return "0";
					}
					else {
						return "0";
					}
				case "Y":
					CalibCameraPosition positionY = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
					if (positionY != null)
					{
						if (positionY.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
							return positionY.Y.ToString(CultureInfo.InvariantCulture);
						else if (positionY.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
							return positionY.Longitude.ToString(CultureInfo.InvariantCulture);
						else
							return "0";
					}
					else {
						return "0";
					}
				case "Z":
					CalibCameraPosition positionZ = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
					if (positionZ != null)
					{
						if (positionZ.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
							return positionZ.Z.ToString(CultureInfo.InvariantCulture);
						else if (positionZ.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
							return positionZ.Height.ToString(CultureInfo.InvariantCulture);

						else
							return "0";
					}
					else {
						return "0";
					}
				case "UseGlobal":
					// Gives "True" or "False", the text bool.TryParse reads back in the UseGlobal
					// handler.
					return ((m_vcaConfiguration.Id & CalibValuesByGlobalFlag) != 0).ToString();
				default:
					return "";
			}
		}

		/// <summary>
		/// Created lazily once and shared by all instances; CreateDynControl is its factory.
		/// </summary>
		public static ClassInfo GetClassInfo()
		{
			if (m_classInfo == null)
			{
				m_classInfo = new ClassInfo();
				m_classInfo.SetName("Positioning");
				m_classInfo.SetProperties(DCProperties.UserPrivileges);
				m_classInfo.createControl = CreateDynControl;
			}
			return m_classInfo;
		}

		public override void Dispose()
		{
			Log("Positioning: Dispose()");
			base.Dispose();
		}

		/// <summary>
		/// Either a calibration write or the ConfigID value counts as saved and clears the change
		/// flag.
		/// </summary>
		public override void ValueWritten(string id, ValueOptions vo)
		{
			Log("Positioning: ValueWritten(" + id + ")");
			if (RcppUtil.ConvertValueToReadAndIDTo0(id) == CameraCalibration)
			{
				IsValueChanged = false;
				SendEventValueSaved();
			}
			if (id == ConfigID)
			{
				IsValueChanged = false;
				SendEventValueSaved();
			}
		}

		/// <summary>
		/// Marshals to the UI thread through Info.Sync before anything else, then routes errors to
		/// RWError, read replies to AddValue and write replies to ValueWritten.
		/// </summary>
		private void OnValueResponseConfig(string id, object value, ValueOptions vo)
		{
			if (Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new Device.ValueResponseEvent(OnValueResponseConfig), new object[] { id, value, vo });
				return;
			}

			if (vo.Error)
			{
				RWError(id, vo);
				return;
			}

			if (vo.IsReadOperation)
				AddValue(id, value, vo);
			else
				ValueWritten(id, vo);
		}

		/// <summary>
		/// Writes the whole current buffer to the device; its reply arrives through
		/// OnValueResponseConfig.
		/// </summary>
		public override void SaveValues()
		{
			Log("Positioning: SaveValues() ");
			if (Info.IDynParentControl.IResourceView != null)
			{
				Camera.Device.WriteDeviceValue(RcppOpCodes.CONF_CAMERA_CALIBRATION_w, (ushort)Camera.ID, m_vcaConfiguration.Buffer, GetValueOptions(OnValueResponseConfig, null));
			}
		}

		/// <summary>
		/// True only when no tracked read is pending; logs each key's state until the first pending
		/// one.
		/// </summary>
		private bool CheckLoadFinished()
		{
			bool loadfinished = true;
			foreach (var v in m_loaded)
			{
				Log("2Positioning:" + v.Key + "/" + (v.Value ? "loaded" : "not loaded"));

				if (!v.Value)
				{
					loadfinished = false;
					break;
				}
			}

			if (loadfinished)
				Log("2Positioning: Load finished");

			return loadfinished;
		}
		/// <summary>
		/// Makes a short tab label. The text is upper-cased; a positive number after the first
		/// space or '/' is returned alone, otherwise the first letter and the letter after the
		/// separator. Examples: "Profile 3" gives "3", "Tab 0" gives "T0", and "Main" gives "MA".
		/// </summary>
		private string shortcut(string tabname)
		{
			string res = tabname.ToUpper();
			int iseparator = res.IndexOfAny(new []{' ', '/'});
			uint number;
			if (uint.TryParse(res.Substring(iseparator + 1), out number) && number > 0)
			{
				return number.ToString();
			}
			if (iseparator > 0)
				res = new string(new char[] { res[0], res[iseparator + 1] });
			else if (res.Length > 2)
				res = new string(new char[] { res[0], res[1] });
			return res;
		}
		/// <summary>
		/// Receives read replies. Each tracked reply marks its key as arrived; when none are
		/// pending, the controls are filled from the calibration buffer unless a read error
		/// occurred, and the state becomes Loaded.
		/// </summary>
		public override void AddValue(string id, object val, ValueOptions vo = null)
		{
			Log("Positioning: SetValue(" + id + ")");
			if (DControl == null)
				return;

			if (State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
			{
				// Control freezed, return here
				return;
			}

			// A reply whose device or camera differs from the current one is ignored.
			if (vo != null && vo.Tag != null)
			{
				if (vo.Device != Camera.Device || Camera != vo.Tag)
				{
					// Value was send in another context
					return;
				}
			}

			string id0 = RcppUtil.ConvertValueIDTo0(id);

			if (m_loaded.ContainsKey(id0)&& !m_loaded[id0])
			{
				m_loaded[id0] = true;
			}
			else
			{
				Log("2VCA: Loaded key " + id + " not requested!");
			}


			if (id0 == CameraCalibration)
			{
				byte[] buffer = val as byte[];
				// For profiles 1 to 239, byte 3 of the buffer is patched with the profile number
				// before parsing, so the Id reflects the selected profile.
				if (m_profile > 0 && m_profile < 240)
				{
					buffer[3] = m_profile;
				}
				m_vcaConfiguration = new VcaConfiguration(buffer);
			}
			else if (id0 == PredefinedMountingList)
			{
				string vs = val as string;
				if (vs != null)
				{
					// A list containing "Wall" or "Corner" makes the mounting panoramic; Load
					// resets this flag on every load.
					if (vs.Contains("Wall") || vs.Contains("Corner"))
						m_isPanoramic = true;
				}

				m_mountpositions.FromString(vs);
			}
			else if (id0 == NumberOfViprocConfigs)
			{
				if (vo.Device.Camera.Count() > 0)
					((vo.Device.Camera.First().Value) as Camera).NumberOfVcaProfiles = Convert.ToUInt32(val);
			}
			else if (id0 == GetProfileAlgoPresetNameList)
			{
				m_confProfileAlgoPresetNameList = new ConfProfileAlgoNameList(val as byte[]);
				string s = m_confProfileAlgoPresetNameList.ToString();
			}

			// The calibration buffer is only parsed here if it was received earlier; without it a
			// null configuration would be used.
			if (CheckLoadFinished())
			{
				if (!ReadWriteError)
				{
					InitGui(m_vcaConfiguration.Buffer);

					SetValuesForRegistredControls(m_vcaConfiguration.Buffer);
				}

				SendEventValueReceived();
				SetDisabledState(true);
				LoadFinished();
				SetState(ControlState.Loaded);
			}
		}

		private void LoadFinished()
		{
			clearLoaded();
		}

		/// <summary>
		/// Suspend and Resume must be paired; they pause parent drawing and this layout in reverse
		/// order.
		/// </summary>
		private void Suspend()
		{
			Info.IDynParentControl.SuspendDrawing();
			this.SuspendLayout();
		}

		private void Resume()
		{
			this.ResumeLayout();
			Info.IDynParentControl.ResumeDrawing();
		}

		/// <summary>
		/// Handles failed reads and writes. Errors on the processor-config count or the mounting
		/// list are treated as arrived; the latter also re-runs AddValue so a load can still finish
		/// without mounting data. Every other error sets ReadWriteError and, when nothing is
		/// pending, clears the load bookkeeping.
		/// </summary>
		public override void RWError(string id, ValueOptions vo)
		{
			Log("Positioning: RWError(" + id + ")");
			if (DControl == null || State == ControlState.Freeze)
				return;

			if (RcppUtil.ConvertValueIDTo0(id) == CameraCalibration)
			{
				ReadWriteError = true;
			}
			else if (RcppUtil.ConvertValueIDTo0(id) == NumberOfViprocConfigs)
			{
				IsValueChanged = false;
				if (m_loaded.ContainsKey(NumberOfViprocConfigs))
				{
					m_loaded[NumberOfViprocConfigs] = true;
				}
				return;
			}
			else if (RcppUtil.ConvertValueIDTo0(id) == PredefinedMountingList)
			{
				IsValueChanged = false;
				if (m_loaded.ContainsKey(PredefinedMountingList))
				{
					m_loaded[PredefinedMountingList] = true;
				}
				m_mountpositions.Reset();
				AddValue("", null);
				return;
			}
			else if (id == ConfigID)
			{
				ReadWriteError = true;
			}
			ReadWriteError = true;

			if (ReadWriteError && CheckLoadFinished())
			{
				LoadFinished();
			}
			
		}

		/// <summary>
		/// Fixed answers: "editmode" gives "1", "tabpage" gives "10", any other key gives
		/// "Unknown".
		/// </summary>
		public override object Get(string key)
		{
			Log("Positioning: Get(" + key + ")");
			if (key.Equals("editmode", StringComparison.InvariantCultureIgnoreCase))
			{
				return "1";
			}
			if (key.Equals("tabpage", StringComparison.InvariantCultureIgnoreCase))
			{
				return "10";
			}
			return "Unknown";
		}

		/// <summary>
		/// Writes one field into its tag and reinserts the tag. The exact strings "-180.00" for
		/// tilt and roll and "0.00" for elevation and focal mark the value as Reset. Any other
		/// text, including an empty string, is parsed with the invariant culture, and a failed
		/// parse stores 0 as Configured.
		/// </summary>
		public override void Set(string key, object val)
		{
			Log("Positioning: Set(" + key + "," + (val != null ? val.ToString() : null) + ")");
			string valstr = val.ToString();
			{
				switch (key)
				{
					case "Tilt":
						{
							CalibCameraOrientation c = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);

							if (c == null)
								c = new CalibCameraOrientation();
							if (valstr == "-180.00")
							{
								c.TiltAngleInfo = CalibCameraOrientation.SourceInfo.Reset;
								c.TiltAngle = 0;
							}
							else
							{
								float tilt = 0;
								float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out tilt);
								c.TiltAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
								c.TiltAngle = tilt;
							}
							m_vcaConfiguration.InsertTag(c);
						}
						break;
					case "Roll":
						{
							CalibCameraOrientation c = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
							if (c == null)
								c = new CalibCameraOrientation();
							if (valstr == "-180.00")
							{
								c.RollAngleInfo = CalibCameraOrientation.SourceInfo.Reset;
								c.RollAngle = 0;
							}
							else
							{
								float roll = 0;
								float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out roll);
								c.RollAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
								c.RollAngle = roll;
							}
							m_vcaConfiguration.InsertTag(c);
						}
						break;
					case "Pan":
						{
							CalibCameraOrientation c = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
							if (c == null)
								c = new CalibCameraOrientation();

							float val2 = 0;
							float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out val2);
							c.PanAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
							c.PanAngle = val2;

							m_vcaConfiguration.InsertTag(c);
						}
						break;
					case "Elevation":
						{
							CalibCameraSurrounding s = (CalibCameraSurrounding)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
							if (s == null)
								s = new CalibCameraSurrounding();
							if (valstr == "0.00")
							{
								s.ElevationInfo = CalibCameraSurrounding.SourceInfo.Reset;
								s.Elevation = 0;
							}
							else
							{
								float val2 = 0;
								float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out val2);
								s.ElevationInfo = CalibCameraSurrounding.SourceInfo.Configured;
								s.Elevation = val2;
							}
							m_vcaConfiguration.InsertTag(s);
						}
						break;
					case "Focal":
						{
							CalibCameraFocalLength f = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(ConfiguredFocalLengthTag);
							if (f == null)
								f = new CalibCameraFocalLength();

							if (valstr == "0.00")
							{
								f.Info = CalibCameraFocalLength.SourceInfo.Reset;
								f.FocalLength = 0;
							}
							else
							{
								float val2 = 0;
								float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out val2);
								f.Info = CalibCameraFocalLength.SourceInfo.Configured;
								f.FocalLength = val2;
							}
							m_vcaConfiguration.InsertTag(f);
						}
						break;
					case "X":
						{
							// X and Y change nothing without a Position tag; with type None the
							// tag is reinserted unchanged.
							CalibCameraPosition positions = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
							if (positions == null)
								break;
							double x = 0;
							double.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out x);
							if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
								positions.X = x;
							else if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
								positions.Latitude = x;
							m_vcaConfiguration.InsertTag(positions);
						}
						break;
					case "Y":
						{
							CalibCameraPosition positions = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
							if (positions == null)
								break;
							double y = 0;
							double.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out y);
							if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
								positions.Y = y;
							else if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
								positions.Longitude = y;
							m_vcaConfiguration.InsertTag(positions);
						}
						break;
					case "Z":
						{
							CalibCameraPosition positions = (CalibCameraPosition)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);
							if (positions != null)
							{
								float z = 0;
								float.TryParse(valstr, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out z);
								if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.Cartesian)
									positions.Z = z;
								else if (positions.CoordinateSystem == CalibCameraPosition.CoordinateSystemType.WGS84)
									positions.Height = z;
								m_vcaConfiguration.InsertTag(positions);
							}

						}
						break;
				}
			}
		}

		/// <summary>
		/// Drops the configuration and the edited-key marker and marks every read as arrived, so
		/// the next LoadValues can request afresh. The profile number is kept.
		/// </summary>
		public override void Reset() 
		{
			Log("Positioning: Reset()");
			base.Reset();

			m_vcaConfiguration = null;
			OrientationCalibration.Reset();
			m_ignorekey = "";

			m_mpPTZEnabled[0] = false;
			m_mpPTZEnabled[1] = false;
			m_mpPTZEnabled[2] = false;
			clearLoaded();
		}

		/// <summary>
		/// Shows the loading animation while loading, unless done is passed. Otherwise it refreshes
		/// all controls from the current buffer, which needs a configuration with a buffer.
		/// </summary>
		private void SetDisabledState(bool done = false)
		{
			if (DControl != null)
			{
				IDynControl parentControl = ParentControl;
				if (State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Error)
				{
					Info.IDynParentControl.SetLoadingAnimation(false);
				}
				else if (State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Loading && !done)
				{
					Info.IDynParentControl.SetLoadingAnimation(true);
				}
				else
				{
					if (m_vcaConfiguration == null)
						return;
					byte[] dState = m_vcaConfiguration.Buffer;

					if (dState == null)
						return;
					Suspend();

					SetValuesForRegistredControls(dState);


					Resume();

					Info.IDynParentControl.SetLoadingAnimation(false);
				}
			}
		}

		/// <summary>
		/// Stores the profile, takes a lock only for non-zero profiles, and refreshes the controls.
		/// A lock result arrives later through OnLockChanged.
		/// </summary>
		private void LockProfile(byte profile)
		{
			m_profile = profile;
			if (Camera != null)
			{
				if (m_profile != 0)
				{
					Log("1Positioning: Lock(" + m_profile + ")");
					LockManager.Lock(this, new List<ISubDevice>() { Camera }, m_profile);
				}
				SetDisabledState();
			}
		}
		/// <summary>
		/// Releases a held profile lock and returns to profile 0.
		/// </summary>
		private void UnLockProfile()
		{
			if (m_profile != 0)
			{
				Log("1Positioning: UnLock(" + m_profile + ")");
				LockManager.UnLock(this);
			}
			m_profile = 0;
		}
		/// <summary>
		/// Getting the lock reloads the values for the locked profile. A lock held elsewhere shows
		/// the in-progress message and disables the tabs.
		/// </summary>
		private void OnLockChanged(ProfileLock plock, LockState state)
		{
			if (State == ControlState.Freeze)
				return;

			if (plock == null || DControl == null)
				return;

			if (state == LockState.LockedByMe)
			{
				clearLoaded();

				if (Camera != null && DControl != null)
				{
					LoadValues((byte)plock.TargetProfile);
				}
			}
			else if (state == LockState.LockedByOther)
			{
				AddErrorMessage(TabPageVideo.TranslatedMessages.ConfigurationInProgress);
				SetErrorMessageInGroup(ParentControl);

				if (m_tabcontrol != null)
					m_tabcontrol.Enabled = false;
			}
		}

		/// <summary>
		/// Reads the Position tag into m_confCameraPositionVC and the CoordinateSystem control; a
		/// missing or Reset tag means "0". On PTZ devices it rebuilds the dome profile list and
		/// selects the lock's target profile. Callers run this before
		/// SetValuesForRegistredControls.
		/// </summary>
		private void InitGui(byte[] vcaconfig)
		{
			if (vcaconfig != null)
			{
				VcaConfiguration config = new VcaConfiguration(vcaconfig);
				CalibCameraPosition camPos = (CalibCameraPosition)config.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Position);

				var csid = GetSlave("CoordinateSystem");
				this.m_confCameraPositionVC.Reset();
				if (camPos != null && camPos.Info != CalibCameraPosition.SourceInfo.Reset)
				{
					m_confCameraPositionVC.Tag.Value = (byte)camPos.CoordinateSystem;
					switch (camPos.CoordinateSystem)
					{
						case CalibCameraPosition.CoordinateSystemType.None:
							if (csid != null)
								csid.ValueString = "0";
							m_confCameraPositionVC.Tag.Value = 0;
							break;
						case CalibCameraPosition.CoordinateSystemType.Cartesian:
							if (csid != null)
								csid.ValueString = "1";
							m_confCameraPositionVC.X.Value = camPos.X.ToString(CultureInfo.InvariantCulture);
							m_confCameraPositionVC.Y.Value = camPos.Y.ToString(CultureInfo.InvariantCulture);
							m_confCameraPositionVC.Z.Value = camPos.Z.ToString(CultureInfo.InvariantCulture);
							break;
						case CalibCameraPosition.CoordinateSystemType.WGS84:
							if (csid != null)
								csid.ValueString = "2";
							m_confCameraPositionVC.X.Value = camPos.Latitude.ToString(CultureInfo.InvariantCulture);
							m_confCameraPositionVC.Y.Value = camPos.Longitude.ToString(CultureInfo.InvariantCulture);
							m_confCameraPositionVC.Z.Value = camPos.Height.ToString(CultureInfo.InvariantCulture);
							break;
					}
				}
				else
				{
					if (csid != null)
						csid.ValueString = "0";
					m_confCameraPositionVC.Tag.Value = 0;
				}
				this.SetLocationCoordinatesFromVZ();
			}

			if (this.Camera.Device.IsPTZCamera)
			{
				// Fill Dynamic Combobox with the used calibration profile of the VCA profile of the dome.
				string domeprofileidlist = "";

				// Global
				domeprofileidlist = "0=" + tr("Global");

				m_showSketch = false;
				if (m_confProfileAlgoPresetNameList != null)
				{
					foreach (ConfProfileAlgoNameItem element in m_confProfileAlgoPresetNameList.Items)
					{
						if (element.preset != 0
								&& element.algotype == PresetAlgorithmType.ObjectBased // only object based intelligent video analytics profile enabled
							)
						{
							domeprofileidlist += "|";
							domeprofileidlist += (element.profilenumber + "=" + tr(element.profilename));
							m_showSketch = true;
						}
					}
				}

				var iDynDomeVcaProfiles = GetSlave("DomeVcaProfiles");
				if (iDynDomeVcaProfiles != null)
				{
					iDynDomeVcaProfiles.Reset();
					iDynDomeVcaProfiles.SetAttribute("valuemap", domeprofileidlist);

					m_profile = 0;
					if (Camera.Lock.TargetProfile > 0)
						m_profile = (byte)Camera.Lock.TargetProfile;
					iDynDomeVcaProfiles.AddValue(iDynDomeVcaProfiles.Info.ID, m_profile.ToString());
				}
			}
			this.EnableLocationControls();
		}

		/// <summary>
		/// Refreshes the controls in updateControls and the error text from the current buffer on
		/// the UI thread.
		/// </summary>
		private void Update()
		{
			if (Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new Action(Update), null);
				return;
			}

			if (Camera != null)
			{
				if (m_vcaConfiguration.Buffer == null)
					return;

				foreach (IDynControl c in updateControls)
				{
					c.Reset();
					c.AddValue(c.Info.ID, GetValue(GetKey(c)));
				}

				IDynControl errorControl = GetSlave("Error");
				if (errorControl != null)
					updateError(m_vcaConfiguration, errorControl);
			}
		}

		/// <summary>
		/// Switches to the chosen dome profile. An unknown profile number falls back to global.
		/// Global or an already-current profile loads immediately; otherwise loading waits for
		/// OnLockChanged to report the lock.
		/// </summary>
		void SetDomeProfile(int v)
		{
			Reset();
			byte profile = 0;
			if (v > 0)
			{
				foreach (ConfProfileAlgoNameItem item in m_confProfileAlgoPresetNameList.Items)
				{
					if (item.profilenumber == v)
						profile = item.profilenumber;
				}
			}
			byte currentProfile = 0;
			if (Camera != null)
				currentProfile = (byte)Camera.Lock.CurrentProfile;
			if (profile == 0)
			{
				UnLockProfile();
			}
			else
			{
				LockProfile(profile);
			}

			if (profile == 0 || currentProfile == profile)
			{
				clearLoaded();

				// Load orientation, calibration
				LoadValues(this.m_profile);
			}
		}

		/// <summary>
		/// Applies a mounting preset: roll 0, and tilt from the moving platform if present, else
		/// the preset's angle. The elevation is reinserted from its own text. The "-1" selection
		/// changes nothing.
		/// </summary>
		private void SetMountPositionValues()
		{
			IDynControl iDynMountPosition = this.GetSlave("MountPosition");
			if (iDynMountPosition == null)
				return;
			CalibCameraMovingPlatformOrientation platformInfo =
				(CalibCameraMovingPlatformOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform);
			int p = GuardedConvert.ToInt32(iDynMountPosition.ValueString);
			string elevation = this.GetValue("Elevation");
			if (p >= 0)
			{
				this.Set("Roll", "0");
				if (platformInfo != null)
				{
					this.Set("Tilt", platformInfo.TiltAngle.ToString(CultureInfo.InvariantCulture));
				}
				else
				{
					this.Set("Tilt", p.ToString(CultureInfo.InvariantCulture));
				}
				this.Set("Elevation", elevation);
			}
		}
		/// <summary>
		/// Applies limits, image and tooltip for the selected coordinate system and records it in
		/// m_confCameraPositionVC.Tag. Cartesian allows ±32767 with 2 decimals; WGS 84 allows ±180
		/// with 8 decimals for X and Y and 5 for Z. A control showing multiple values is left
		/// alone.
		/// </summary>
		private void SetLocationCoordinatesFromVZ()
		{
			IDynControl iDynCoordinateSystem = GetSlave("CoordinateSystem");
			if (iDynCoordinateSystem != null && !iDynCoordinateSystem.MultipleValue)
			{
				m_confCameraPositionVC.Tag.Reset();

				IDynControl iDynImageCoordinateSystem = GetSlave("ImageCoordinateSystem");

				switch (iDynCoordinateSystem.ValueString)
				{
					case "1":
						foreach (IDynControl c in GetSlaves(new string[] { "X", "Y", "Z" }))
						{
							c.SetAttribute("decimalplaces", "2");
							c.SetAttribute("minval", "-32767");
							c.SetAttribute("maxval", "32767");
						}
						m_confCameraPositionVC.Tag.Value = 1;
						iDynImageCoordinateSystem.SetAttribute("image", "cartesian.png");
						iDynCoordinateSystem.ToolTipText = tr("The Cartesian coordinate system describes each point in the space by a combination of the position on three orthogonal axes X, Y and Z. A right-handed coordinate system is used, where X and Y span the ground plane and Z describes the elevation of the ground plane.");
						iDynImageCoordinateSystem.Visible = true;
						break;
					case "2":
						foreach (IDynControl c in GetSlaves(new string[] { "X", "Y" }))
						{
							c.SetAttribute("decimalplaces", "8");
							c.SetAttribute("minval", "-180");
							c.SetAttribute("maxval", "180");
						}
						IDynControl tz = GetSlave("Z");
						tz.SetAttribute("decimalplaces", "5");
						tz.SetAttribute("minval", "-32767");
						tz.SetAttribute("maxval", "32767");
						iDynImageCoordinateSystem.SetAttribute("image", "wgs84.png");
						iDynCoordinateSystem.ToolTipText = tr("Set coordinates for locating the camera on a map. WGS 84 are GPS coordinates. Cartesian coordinates can be used for local map coordinates, e.g. floor plans.");
						iDynImageCoordinateSystem.Visible = true;
						m_confCameraPositionVC.Tag.Value = 2;
						break;
					default:
						iDynImageCoordinateSystem.Visible = false;
						iDynCoordinateSystem.ToolTipText = "";
						m_confCameraPositionVC.Tag.Value = 0;
						break;
				}
			}

		}
		/// <summary>
		/// Sets X, Y, Z and Pan to "0" after a coordinate system change.
		/// </summary>
		private void ResetLocationCoordinates()
		{
			IDynControl iDynCoordinateSystem = GetSlave("CoordinateSystem");
			if (iDynCoordinateSystem == null)
				return;
			foreach (var key in new[] { "X", "Y", "Z", "Pan" })
			{
				var val = GetSlave(key);
				val.Reset();
				val.AlwaysDisabled = m_dependent;
				val.AddValue(null, "0");
			}
		}
		/// <summary>
		/// PTZ only. In the global configuration, or with global values on, Elevation shows
		/// m_globalElevation and is written into the tags. In a profile, global values disable the
		/// Reload buttons and the fields and copy in the internal value. GetValue only knows
		/// TiltInternal, RollInternal and FocalInternal, so Elevation is handled by the first
		/// block.
		/// </summary>
		private void EnableUseGlobal(bool useglobal)
		{
			if (Camera.Device.IsPTZCamera)
			{
				if (m_profile == 0 | useglobal)
				{
					IDynControl iDynControl = GetSlave("Elevation");
					iDynControl.Reset();
					iDynControl.AddValue(null, m_globalElevation);
					iDynControl.AlwaysDisabled = useglobal || m_dependent;
					Set("Elevation", m_globalElevation);
				}

				if (m_profile != 0)
				{
					string[] parameters = new[] { "Elevation", "Tilt", "Roll", "Focal" };
					foreach (string p in parameters)
					{
						IDynControl iDynControl = GetSlave("Reload" + p);
						if (iDynControl != null)
							iDynControl.AlwaysDisabled = useglobal;

						iDynControl = GetSlave(p);
						if (iDynControl != null)
						{
							if (useglobal)
							{
								var pv = this.GetValue(p + "Internal");
								if (pv != "")
								{
									iDynControl.Reset();
									iDynControl.AddValue(null, pv);
									Set(p, pv);
								}
							}
							iDynControl.AlwaysDisabled = useglobal;
						}
					}
				}
			}
		}
		/// <summary>
		/// The selector is hidden in a profile while no coordinate system is set. Coordinate fields
		/// are hidden for "0" and relabelled for Cartesian or WGS 84. Pan is locked in a profile
		/// once coordinates are set, and dependent calibration locks all location fields.
		/// </summary>
		private void EnableLocationControls()
		{
			IDynControl iDynCoordinateSystem = GetSlave("CoordinateSystem");
			if (iDynCoordinateSystem == null)
				return;

			iDynCoordinateSystem.Visible = m_profile == 0 || iDynCoordinateSystem.ValueString != "0";

			bool coordsEnabled = true;
			switch (iDynCoordinateSystem.ValueString)
			{
				case "0":
					coordsEnabled = false;
					break;
				case "1":
					this.SetLabelTextByControlKey("X", tr("X [m]"), tr("The location of the camera on the ground on the X-axis."));
					this.SetLabelTextByControlKey("Y", tr("Y [m]"), tr("The location of the camera on the ground on the Y-axis."));
					this.SetLabelTextByControlKey("Z", tr("Z [m]"), tr("The elevation of the ground plane. To determine the elevation of the camera, add the Z [m] value and the Height [m] value of the camera."));
					this.SetLabelTextByControlKey("Pan", tr("Azimuth [°]"), tr("The orientation of the camera in a counter-clockwise angle starting with 0° on the X-axis. If the camera is directed towards the Y-axis, the azimuth is 90°."));
					coordsEnabled = true;
					break;
				case "2":
					this.SetLabelTextByControlKey("X", tr("Latitude"), tr("Latitude is the north-south position of the camera in the spherical coordinate system WGS 84."));
					this.SetLabelTextByControlKey("Y", tr("Longitude"), tr("Longitude is the east-west position of the camera in the spherical coordinate system WGS 84."));
					this.SetLabelTextByControlKey("Z", tr("Ground level [m]"), tr("The elevation of the ground above sea level. To determine the elevation of the camera, add the Ground level [m] value and the Height [m] value of the camera."));
					this.SetLabelTextByControlKey("Pan", tr("Azimuth [°]"), tr("The orientation of the camera in a counter-clockwise angle starting with 0° in the east. If the camera is directed towards the north, the azimuth is 90°."));
					coordsEnabled = true;
					break;
			}
			this.SetControlVisibleByKey(locationParameterArray, coordsEnabled);
			IDynControl iDynPan = this.GetSlave("Pan");
			if (iDynPan != null)
				iDynPan.AlwaysDisabled = m_profile != 0 && iDynCoordinateSystem.ValueString != "0";
			if (m_dependent)
			{
				foreach (var key in locationParameterArray)
				{
					var val = GetSlave(key);
					val.AlwaysDisabled = true;
				}
			}

		}
		private void SetLabelTextByControlKey(string key, string text, string tooltip)
		{
			IDynControl iDynControl = this.GetSlave(key);
			iDynControl.Info.Label = text;
			iDynControl.ToolTipText = tooltip;
		}
		/// <summary>
		/// A multi-valued mount selection hides all calibration fields, disables tabs 1 and 2 and
		/// returns to tab 0, then reloads. "-1" shows all fields (Focal unless panoramic). A fixed
		/// preset shows only the image and Elevation and writes the preset angle as tilt.
		/// </summary>
		private void EnableMountPositionControls()
		{
			IDynControl iDynMountPosition = this.GetSlave("MountPosition");
			if (iDynMountPosition == null)
				return;

			string[][] pointers = new string[][] { new[] { "ImageMount", "Elevation" }, new[] { "Tilt", "Roll" }, new[] { "Focal" } };

			if (iDynMountPosition.MultipleValue)
			{
				foreach (var s in pointers)
				{
					this.SetControlVisibleByKey(s, false);
				}

				if (m_tabcontrol != null)
				{
					m_tabcontrol.SetTabEnabled(1, false);
					m_tabcontrol.SetTabEnabled(2, false);
					m_tabcontrol.Invalidate();
					if (m_tabcontrol.SelectedIndex > 0)
					{
						m_tabcontrol.SelectedIndex = 0;

						// Trigger reloading, etc.
						Info.IDynParentControl.LoadValues(null);
					}
				}

				return;
			}

			switch (iDynMountPosition.ValueString)
			{
				// Imager map = -1, Ceiling = 0, 45° = 45; Wall = 90; Corner = 270
				case "-1":
					for (int i = 0; i < 2; i++)
					{
						this.SetControlVisibleByKey(pointers[i], true);
					}
					this.SetControlVisibleByKey(pointers[2], !m_isPanoramic);
					if (m_tabcontrol != null)
					{
						m_tabcontrol.SetTabEnabled(1, m_showSketch);
						m_tabcontrol.SetTabEnabled(2, m_showSketch);
						m_tabcontrol.Invalidate();
					}
					break;
				case "0":
				case "45":
				case "270":
				case "90":
					this.SetControlVisibleByKey(pointers[0], true);
					this.SetControlVisibleByKey(pointers[1], false);
					this.SetControlVisibleByKey(pointers[2], !m_isPanoramic && !this.Camera.Device.IsPTZCamera);

					// Presets above 180 become negative tilts: "270" gives -90.
					float valcap = 0;
					float.TryParse(iDynMountPosition.ValueString, NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out valcap);
					if (valcap > 180)
						valcap -= 360;

					CalibCameraOrientation c = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
					if (c == null)
						c = new CalibCameraOrientation();
					c.TiltAngleInfo = CalibCameraOrientation.SourceInfo.Configured;
					c.TiltAngle = valcap;
					m_vcaConfiguration.InsertTag(c);

					var iDynTilt = GetSlave("Tilt");
					iDynTilt.Reset();
					iDynTilt.AddValue(null, valcap.ToString(CultureInfo.InvariantCulture));

					if (m_tabcontrol != null)
					{
						m_tabcontrol.SetTabEnabled(1, m_showSketch);
						m_tabcontrol.SetTabEnabled(2, m_showSketch);
						m_tabcontrol.Invalidate();
					}
					break;
			}
		}

		static string tr(string text)
		{
			return Translator.Translate("VCA", text);
		}
		/// <summary>
		/// Requests the calibration buffer. Byte 0 is 128, and for profiles 1 to 239 byte 2 is 64
		/// and byte 3 the profile. A pending calibration read blocks a second one until a reply or
		/// clearLoaded marks it arrived. PTZ devices get the longer timeout.
		/// </summary>
		public void LoadValues(byte profilenr, Device.ValueResponseEvent responds = null)
        {
            if (Camera != null && DControl != null)
			{
				byte[] buffer = new byte[4];
				{
					buffer[0] = 128;
					if (m_profile > 0 && m_profile < 240)
					{
						buffer[2] = 64;
						buffer[3] = m_profile;
					}
				}

				if (!m_loaded[CameraCalibration])
				{
					return;
				}
				m_loaded[CameraCalibration] = false;

				ValueOptions vo = null;
				if (responds == null)
					vo = GetValueOptions(null);
				else
					vo = GetValueOptions(responds, null);
				vo.ReadTimeout = 7000;
				if (Camera.Device.IsPTZCamera)
					vo.ReadTimeout = extendedTimeout;

				Camera.Device.ReadDeviceValue(RcppOpCodes.CONF_CAMERA_CALIBRATION_r, (ushort)Camera.ID, buffer, RcppDataType.POctet, vo);
            }
        }

		/// <summary>
		/// Full reload: resets state, runs the device checks in Load, restores default visibility,
		/// then requests calibration, mounting list and, on PTZ devices, the preset list. The
		/// replies finish loading in AddValue; this method finishes directly only if nothing ended
		/// up pending.
		/// </summary>
		public override void LoadValues()
        {
            this.Reset();
            this.Load();

            Info.IDynParentControl.SetLoadingAnimation(false);

			// A profile without a known global elevation is released so the global values load
			// first.
			if (m_profile != 0 && m_globalElevation == "" && Camera != null && Camera.Device.IsPTZCamera)
				UnLockProfile();

			Log("Positioning: LoadValues()");

            this.SuspendLayout();
            foreach (IDynControl c in GetSlaves2("CoordinateSystem","ImageCoordinateSystem", "X", "Y", "Z", "Pan", "MountPosition"))
            {
                c.Visible = true;
                c.AlwaysDisabled = false;
            }

			foreach (IDynControl c in GetSlaves2("Reset", "Load", "Save"))
			{
				bool b = Settings.Settings.ExpertMode;
				c.Visible = b;
				c.AlwaysDisabled = !b;
			}

            this.ResumeLayout();

			m_mountpositions.Reset();

			LoadValues(m_profile);
			if (Camera == null)
				return;

			m_loaded[PredefinedMountingList] = false;
			var vo = GetValueOptions(null);
			if (Camera.Device.IsPTZCamera)
				vo.ReadTimeout = extendedTimeout;
			Camera.Device.ReadDeviceValue(RcppOpCodes.CONF_PREDEFINED_MOUNTING_LIST, (ushort)Camera.ID, vo);

            // Dome offering VCA profiles
			if (Camera.Device.IsPTZCamera)
			{
				m_loaded[GetProfileAlgoPresetNameList] = false;
				var vo2 = GetValueOptions(null);
				vo2.ReadTimeout = extendedTimeout;
				Camera.Device.ReadDeviceValue(RcppOpCodes.CONF_GETPROFILE_ALGO_PRESET_NAME_LIST, (ushort)Camera.ID, vo2);
			}
            
			// Several selected cameras stop here with an error after the reads were already
			// requested.
			if (Info.IDynParentControl.IResourceView.Targets.Cameras.Count() > 1)
            {
                SetError(tr("Multiselection"));
                return;
            }

			var allLoaded = m_loaded.All(x => x.Value);
			if (allLoaded || CheckLoadFinished())
			{
                SendEventValueReceived();
                SetDisabledState();
                LoadFinished();
            }
        }

        /// <summary>
        /// Marks every tracked read as arrived.
        /// </summary>
        private void clearLoaded()
        {
            m_loaded.Keys.ToList().ForEach((k) => m_loaded[k] = true);
		}

        private void SetError(string msg)
        {
            AddErrorMessage(msg);
            SetErrorMessageInGroup(ParentControl);

            if (m_tabcontrol != null)
                m_tabcontrol.Enabled = false;

            Resume();
        }

        /// <summary>
        /// Checks that the device can be calibrated and sets m_dependent and m_isPanoramic for the
        /// coming load. Each failed check shows an error and returns, but LoadValues() continues
        /// its reads afterwards.
        /// </summary>
        public void Load()
        {
			if (State == Britetec.VidosLite.ConfigManager.DynLayout.ControlState.Freeze)
			{
				// Control freezed, return here
				return;
			}

			bool unlocked = ( Settings.Settings.Restrictions & Settings.Settings.RestrictionFlags.LockVCA) == 0;
			bool macPermission = true;
			if (this.Info.IsDeviceProtected)
            {
                this.SetErrorMessageInGroup(this.ParentControl);
                if (m_tabcontrol != null)
                    m_tabcontrol.Enabled = false;
                return;
            }

			if (!macPermission)
			{
				SetError("");
				return;
			}


			if (Info.IDynParentControl.IResourceView.Targets.Cameras == null || Info.IDynParentControl.IResourceView.Targets.Cameras.Count() == 0)
			{
				SetError(tr("No device selected."));
				return;
			}

			ConfCapabilityList cap;
			if(!Camera.Device.Capabilities.TryGetCommon(out cap))
			{
				SetError(tr("Device capability unknown."));
				return;
			}

			bool isMPlatform = false;
			bool isObjectBased = false;
			bool isNotSupported = false;

			bool setorientationcalibratonver2 = RcppUtil.IsDeviceFirmwareVersion(Camera.Device, ">=", 1104u);

			m_isPanoramic = false;

			ConfDeviceCapabilities devcap = null;
			if(Camera.Device.Capabilities.TryGetRcpp(out devcap))
			{
				m_dependent = devcap.CalibrationLineDependencies.CalibrationDependent(Camera.ID);
			}
			else 
			{
				m_dependent = false;
			}

			// Moving-platform device types need the firmware version check to pass; all other
			// types are treated as object based.
			switch (Camera.Device.Type)
			{
				// Moving platform
				case DeviceType.Flexidome_PTZ_IP:
				case DeviceType.RBU_Pan_Tilt_Unit__Metal_:
				case DeviceType.MIC_400_IP_PTZ:
				case DeviceType.VG5_PTZ_with_AUTODOME_camera:
				case DeviceType.AUTODOME_Indoor_PTZ_camera:
				case DeviceType.AUTODOME_Outdoor_PTZ_camera:

					// Needs enable calibration at certain firmware level
					if (setorientationcalibratonver2)
						isMPlatform = true;
					else
						isNotSupported = true;

					break;
				// Object Based 
				default:
					isObjectBased = true;

					break;
			}
			if (!isMPlatform && !isObjectBased && !isNotSupported)
			{
				SetError(tr("No device selected."));
				return;
			}

			if (Camera.Device.Capabilities.VideoInputCount <= 0)
			{
				SetError("Video input count is 0.");
				return;
			}
		}

		/// <summary>
		/// Unfreezing resets to profile 0, starts the two-second reload timer and subscribes to
		/// lock changes; freezing reverses all three. A repeated freeze only reaches the base. The
		/// timer is created on the first unfreeze.
		/// </summary>
		public override void Freeze(bool on)
		{
			if (on && State == ControlState.Freeze)
			{
				// Is already freezed
				base.Freeze(on);
				return;
			}
			base.Freeze(on);

			Log("Positioning: Freeze(" + on + ")");
			if (!on)
			{
				LockProfile(0);

				if (m_loadtimer == null)
				{
					this.m_loadtimer = new Timer();
					this.m_loadtimer.SynchronizingObject = DeviceManager.SynchronizingObject;
					this.m_loadtimer.Interval = 2000;
				}
				this.m_loadtimer.Elapsed += LoadTimer_Tick;
				this.m_loadtimer.Start();

				LockManager.lockChanged += OnLockChanged;
			}
			else
			{
				this.m_loadtimer.Stop();
				this.m_loadtimer.Elapsed -= LoadTimer_Tick;
				
				UnLockProfile();

				LockManager.lockChanged -= OnLockChanged;
			}
		}

        /// <summary>
        /// Polls the device only when no read is pending and the control is Loaded or Changed. The
        /// reply goes to TimerLoadValues instead of AddValue, so user edits are not replaced.
        /// </summary>
        public void LoadTimer_Tick(object sender, EventArgs e)
        {
			if (m_viprocConfigChanged)
			{
				Log("Positioning: ViprocConfigurationChanged()");
				m_viprocConfigChanged = false;
				return;
			}

			// only get updated values if all fields are loaded
			bool alltagsloaded = m_loaded.All(x => x.Value);
			if (alltagsloaded)
			{
				if (State == ControlState.Loaded || State == ControlState.Changed)
				{
					// Get Orientation, calibration
					Device.ValueResponseEvent evtDone = TimerLoadValues;
					LoadValues(m_profile, evtDone);
				}
			}
        }

		/// <summary>
		/// Merges only the internal tags (internal focal length, MovingPlatform, SensorInfo,
		/// GlobalElevation) from a timer read into the current configuration. They are inserted
		/// unless they equal m_lasttags element by element. The comparison is only made when roll
		/// and tilt, and the configured focal length, are set or their internal tags are absent;
		/// otherwise the tags are always inserted.
		/// </summary>
		public void UpdateInternalValues(byte[] configuration)
		{
			if (m_vcaConfiguration == null)
				return;

			var c = new VcaConfiguration(configuration);
			var tags = c.GetTags(new[] {InternalFocalLengthTag
			,Tags.CalibCameraTags.CalibCameraTag.FullID.MovingPlatform
			,Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo
			,Tags.CalibCameraTags.CalibCameraTag.FullID.GlobalElevation}
			,0);
			// The condition below groups as (co present and roll and tilt not Reset) or no
			// SensorInfo tag, because && binds tighter than ||.
			bool equal = false;
			CalibCameraOrientation co = (CalibCameraOrientation)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Orientation);
			CalibCameraSurrounding cs = (CalibCameraSurrounding)m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.Surrounding);
			CalibCameraFocalLength cf = (CalibCameraFocalLength)m_vcaConfiguration.GetTag(ConfiguredFocalLengthTag);
			var tagex = m_vcaConfiguration.GetTag(InternalFocalLengthTag);
			var tagss = m_vcaConfiguration.GetTag(Tags.CalibCameraTags.CalibCameraTag.FullID.SensorInfo);
			// ignore values from MovingPlatform and SensorInfo if not used in calibration
			if (co != null && co.RollAngleInfo != CalibCameraOrientation.SourceInfo.Reset && co.TiltAngleInfo != CalibCameraOrientation.SourceInfo.Reset
				|| tagss == null)
			{
				if (cf != null && cf.Info != CalibCameraFocalLength.SourceInfo.Reset // internal focal length may become 0
					|| tagex == null)
				{
					if (this.m_lasttags != null
						&& tags != null
						&& tags.Count == this.m_lasttags.Count
					)
					{
						equal = true;
						for (int i = 0; i < tags.Count; i++)
						{
							if (!this.m_lasttags[i].Equals(tags[i]))
							{
								equal = false;
								break;
							}
						}
					}
					else if (tags == null)
					{
						// An empty read with a null result counts as unchanged and clears the
						// stored set.
						m_lasttags = tags;
						equal = true;
					}
				}
			}

			if (!equal)
			{
				this.m_lasttags = tags;
				this.SetConfigTags(tags);
			}
		}

		/// <summary>
		/// Inserts each tag, replacing one with the same ID as InsertTag does elsewhere. It returns
		/// false and changes nothing for null or empty input or when no configuration is loaded.
		/// </summary>
		public bool SetConfigTags(List<VcaConfigTag> tags)
		{
			if (tags == null || tags.Count == 0 || m_vcaConfiguration == null)
				return false;

			foreach (VcaConfigTag tag in tags)
			{
				m_vcaConfiguration.InsertTag(tag);
			}
			return true;
		}

		/// <summary>
		/// Timer reply handler: merges internal values from a calibration read, then marks every
		/// read as arrived so the next tick can poll again.
		/// </summary>
		public void TimerLoadValues(string id, object val, ValueOptions vo)
		{
			if (RcppUtil.ConvertValueToReadAndIDTo0(id) == CameraCalibration)
			{
				byte[] buffer = val as byte[];
				this.UpdateInternalValues(buffer);

				this.clearLoaded();
			}
        }


	}
}
