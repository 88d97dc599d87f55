/*
 * Computes layout values for a selection of devices. Each GPV_ method takes the selected device
 * list, the resource view and a key, and returns text: "True"/"False" flags, a count as a number
 * string, or an option list of value=label pairs joined by "|". Most flag methods require every
 * device to qualify and answer False for an empty selection. Count methods answer "0" when the
 * selection is empty or the container reports multiple values. Shared helpers decide platform,
 * firmware and licence support per device, and no state is kept between calls.
 */
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.CBSLicensing;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public partial class DynLayoutTools
	{
		/// <summary>
		/// True only when every selected device reports at least one TLS server certificate; the
		/// first device with none ends the scan with False.
		/// </summary>
		private static string GPV_sel_http_certpresent(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return bool.FalseString;
			}
			foreach (IDevice device in devices)
			{
				if (device.TLS.ServerCertificate.Count() == 0)
				{
					return bool.FalseString;
				}
			}
			return bool.TrueString;
		}

		/// <summary>
		/// Each device's HWVersion is parsed as hexadecimal, mapped to a hardware id and looked up
		/// in the table below. The loop stops at the first device not found, so the flag left after
		/// the loop answers for the whole selection.
		/// </summary>
		private static string GPV_all_dev_has_menu_button(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}
			byte[] all_dev_menu_button = { 0x47, 0x48, 0x4F, 0x50, 0x56, 0x57, 0x58, 0x59, 0x5A, 0x69, 0x71, 0x74, 0x77, 0x8C, 0x97, 0x91, 0x94, 0x9E, 0x9F };
			bool all_dev_have_menu = false;
			foreach (var itm in devices)
			{
				// A device with an empty HWVersion skips the lookup and keeps the flag as the
				// previous device set it, so as the first device it ends the scan with False.
				if (!string.IsNullOrEmpty(((IDevice)itm).HWVersion))
				{
					byte hwId = DeviceTypes.GetRcppHwId(Convert.ToUInt32(((IDevice)itm).HWVersion, 16));
					// The flag is reset per device so that a match by an earlier device cannot
					// carry over to one whose id is not in the table.
					all_dev_have_menu = false;

					for (int k = 0; k < all_dev_menu_button.Length; k++)
					{
						if (hwId == all_dev_menu_button[k])
						{
							all_dev_have_menu = true;
							break;
						}
					}


				}
				if (!all_dev_have_menu)
				{
					break;
				}
			}
			return all_dev_have_menu.ToString();
		}

		/// <summary>
		/// True only when DevSupportCBS accepts every device in the selection.
		/// </summary>
		public static string GPV_dev_support_cbs(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			foreach (IDevice dev in devices)
			{
				if (!DevSupportCBS(dev))
				{
					return "False";
				}
			}
			return "True";
		}

		/// <summary>
		/// True only when IsSstDevice reports every device as a SAST system.
		/// </summary>
		public static string GPV_dev_support_sast(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			foreach (IDevice dev in devices)
			{
				if (!IsSstDevice(dev))
				{
					return "False";
				}
			}
			return "True";
		}

		/// <summary>
		/// A device without RCPP capabilities counts as not SAST rather than raising an error.
		/// </summary>
		public static bool IsSstDevice(IDevice device)
		{
			if (!device.Capabilities.TryGetRcpp(out var results)) return false;

			return results.IsSastSystem;
		}

		/// <summary>
		/// The checks run in order: firmware version, then OEM flag, then platform, so an OEM
		/// device is rejected even on a listed platform. Example: a non-OEM CPP14 device at 1600
		/// returns true, while the same device at 1599 returns false.
		/// </summary>
		public static bool DevSupportCBS(IDevice device)
		{
			//Currently version 3.20 or greater is enough for CBS
			if (device.SWVersionInt < 1600)
			{
				return false;
			}

			if (device.TypeInfo.IsOEM)
			{
				return false;
			}

			if (device.TypeInfo.Platform == DTPlatform.CPP13)  // Gen1 VIP X1600 onl V7
			{
				return true;
			}

			// Any platform not named in this switch falls through to false.
			switch (device.TypeInfo.Platform)
			{

				//Gen4
				case DTPlatform.CPP4:
				case DTPlatform.CPP6:
				case DTPlatform.CPP7:
				case DTPlatform.CPP7_3:
				case DTPlatform.CPP13://VIP X V7
				case DTPlatform.CPP14://DIVAR
				case DTPlatform.CPP16://VRM controller II
				case DTPlatform.CPP15://Hybrid
					return true;
			}

			return false;
		}

		/// <summary>
		/// True only when every device is non-OEM and runs a listed platform at version 1376 or
		/// higher, and at least one device is below 1600. Example: versions 1500 and 1700 give
		/// True; 1700 and 1800 give False because neither is counted; any device below 1376 returns
		/// False at once.
		/// </summary>
		private static string GPV_dev_support_mixed_cbs_legacy(ArrayList devices, IResourceView iResourceView, string key)
		{
			// Leagcy decoders work with CBS module installed on central system.
			//mixed cbs and legacy currently is no longer supported (previously it worked)

			if (devices.Count == 0)
			{
				return "False";
			}

			int mixCount = 0;

			foreach (IDevice dev in devices)
			{
				if (dev.SWVersionInt < 1376)
				{
					return "False";
				}

				if (dev.TypeInfo.IsOEM)
				{
					return "False";
				}

				switch (dev.TypeInfo.Platform)
				{
					case DTPlatform.CPP4:
					case DTPlatform.CPP6:
					case DTPlatform.CPP7:
					case DTPlatform.CPP7_3:
					case DTPlatform.CPP13://VIP X V7
					case DTPlatform.CPP14:
					case DTPlatform.CPP16:
					case DTPlatform.CPP15:
						break;

					default:
						return "False";
				}


				// The lower bound always holds here because smaller versions have already
				// returned, so only the upper bound decides whether the device is counted.
				if ((dev.SWVersionInt >= 1376) && (dev.SWVersionInt < 1600))
				{
					mixCount++;
				}
			}


			return mixCount > 0 ? "True" : "False";
		}

		/// <summary>
		/// A device passes at version 1632 or higher if it is one of the two allowed OEM types, or
		/// if it is a non-OEM device accepted by the platform rules below. One failing device makes
		/// the whole answer False.
		/// </summary>
		private static string GPV_dev_support_stratocast(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			foreach (IDevice dev in devices)
			{
				if (dev.SWVersionInt < 1632)
				{
					return "False";
				}

				if (dev.TypeInfo.IsOEM)
				{
					if (dev.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.VCAOEM1 ||
					   dev.Type == Mivotra.Config.ConfigManager.Shared.Enumerators.Devices.DeviceType.KTCamera)
					{
						// continue skips the platform switch, so these two OEM types need only the
						// version check.
						continue;
					}
					return "False";
				}

				switch (dev.TypeInfo.Platform)
				{
					case DTPlatform.CPP4:
					case DTPlatform.CPP6:
					case DTPlatform.CPP7:
					case DTPlatform.CPP7_3:
					case DTPlatform.CPP13:
						break;

					// These platforms must also reach 2160, on top of the 1632 already checked.
					case DTPlatform.CPP14:
					case DTPlatform.CPP16:
					case DTPlatform.CPP15:
						if (dev.SWVersionInt < 2160)
						{
							return "False";
						}
						break;

					// Platforms not listed above are accepted only when the device reports itself
					// as a SAST system.
					default:
						if (!IsSstDevice(dev))
						{
							return "False";
						}
						break;
				}
			}

			return "True";
		}

		// device specific proep property checks
		private static string GPV_boschdev_support_eventbrokers(ArrayList devices, IResourceView iResourceView, string key)
		{
			//avenusPRO based decoders (CPP6,CPP7,CPP7.3) are not supported
			if (devices.Count == 0)
			{
				return "False";
			}

			// Each device must be on one of the listed platforms and meet that group's minimum
			// version, 1921 or 2080; any other platform makes the result False.
			foreach (IDevice dev in devices)
			{
				switch ((dev.TypeInfo.Platform))
				{
					case DTPlatform.CPP6:
					case DTPlatform.CPP7:
					case DTPlatform.CPP7_3:
						if (dev.SWVersionInt < 1921) //3.60
						{
							return "False";
						}
						break;
					case DTPlatform.CPP13:
					case DTPlatform.CPP14:
					case DTPlatform.CPP16:
					case DTPlatform.CPP15:
						if (dev.SWVersionInt < 2080) //3.60
						{
							return "False";
						}
						break;
					default:
						return "False";
				}
			}

			return "True";
		}


		//ip address and jt server ip selection

		public static string GPV_sel_ip_address(ArrayList devices, IResourceView iResourceView, string key)
		{
			// The result depends only on the host's interfaces: it is the first IPv4, non-loopback
			// unicast address, in the order the system enumerates interfaces and their addresses.
			foreach (NetworkInterface netInt in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation netAddr in netInt.GetIPProperties().UnicastAddresses)
				{
					if (netAddr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(netAddr.Address))
					{
						return netAddr.Address.ToString();
					}
				}
			}
			// "+" is returned when the host has no such address.
			return "+";
		}

		/// <summary>
		/// Builds an option list from every IPv4, non-loopback unicast address on the host, with
		/// each address used as both value and label. For example, two addresses A and B give
		/// "A=A|B=B"; with no address the result is an empty string.
		/// </summary>
		private static string GPV_sel_ip_addresses(ArrayList devices, IResourceView iResourceView, string key)
		{
			var sb = new System.Text.StringBuilder();
			foreach (NetworkInterface netInt in NetworkInterface.GetAllNetworkInterfaces())
			{
				foreach (UnicastIPAddressInformation netAddr in netInt.GetIPProperties().UnicastAddresses)
				{
					if (netAddr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && !IPAddress.IsLoopback(netAddr.Address))
					{
						// The separator goes before every entry except the first, so the list
						// never starts or ends with "|".
						if (sb.Length > 0)
						{
							sb.Append("|");
						}
						sb.Append(netAddr.Address.ToString());
						sb.Append("=");
						sb.Append(netAddr.Address.ToString());
					}
				}
			}
			return sb.ToString();
		}


		/// <summary>
		/// False when the device returns no licence bytes; otherwise the bit for the licence type
		/// decides.
		/// </summary>
		public static bool HasLicense(IDevice device, CBSLicensing.CBSLicenseType license)
		{
			var licenseBytes = GetLicenseBytes(device);

			if (licenseBytes == null || licenseBytes.Length == 0)
				return false;

			return IsLicenseSet(licenseBytes, license);
		}

		/// <summary>
		/// A null array throws and an empty one gives false. The licence bytes are read once, and
		/// the answer is true as soon as any listed type's bit is set.
		/// </summary>
		public static bool HasAnyLicense(IDevice device, CBSLicensing.CBSLicenseType[] license)
		{
			if (license == null)
				throw new ArgumentNullException(nameof(license));

			if (license.Length == 0)
				return false;

			var licenseBytes = GetLicenseBytes(device);

			if (licenseBytes == null || licenseBytes.Length == 0)
				return false;

			foreach (var t in license)
			{
				if (IsLicenseSet(licenseBytes, t))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Firmware at 1587 or above reads one device value and older firmware another; element 0
		/// is taken as a byte array. GPV_isPoeLicense makes the same choice.
		/// </summary>
		private static byte[] GetLicenseBytes(IDevice device)
		{
			var opCode = (device.SWVersionInt >= 1587 ? 0x0C4A0C30u : 0x09E00C30u);
			return device.GetDeviceValue((OpCode)opCode).GetByteArray(0);
		}

		/// <summary>
		/// The licence type's numeric value is a bit index counted from the last byte of the array,
		/// which holds bits 0 to 7. Example: value 13 gives byte offset 1 and bit 5, so mask 0x20
		/// is tested on licenseBytes[Length - 2].
		/// </summary>
		private static bool IsLicenseSet(byte[] licenseBytes, CBSLicensing.CBSLicenseType license)
		{
			var byteOffset = (int)license / 8;
			var bitOffset = (int)license % 8;

			// An index beyond the array is treated as licence not set, rather than reading out of
			// range.
			if (licenseBytes.Length <= byteOffset)
			{
				return false;
			}

			var bitMask = 1 << (bitOffset);

			return (licenseBytes[licenseBytes.Length - (byteOffset + 1)] & bitMask) == bitMask;
		}

		/// <summary>
		/// Returns a bool, not a string. It is true only when every device has the tested bit set;
		/// an empty selection or a device with no licence bytes gives false.
		/// </summary>
		public static bool GPV_isPoeLicense(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return false;
			}

			RcpPlusValue rcpVal = null;

			foreach (IDevice item in devices)
			{
				if (item.SWVersionInt >= 1587)
					rcpVal = item.GetDeviceValue((OpCode)0x0C4A0C30u);
				else
					rcpVal = item.GetDeviceValue((OpCode)0x09E00C30u);

				var lBytes = rcpVal.GetByteArray(0);
				if (lBytes == null || lBytes.Length == 0)
					return false;

				// Tests mask 0x10 on the ninth byte from the end, which in IsLicenseSet's
				// numbering is bit index 68 (byte offset 8, bit 4).
				if ((lBytes[lBytes.Length - 9] & 0x10) != 0x10)
					return false;
			}

			return true;
		}


		/// <summary>
		/// This wrapper and the next pass a fixed resolution to GPV_caplist_video_res_XXX, which
		/// answers in lowercase "true"/"false".
		/// </summary>
		private static string GPV_caplist_video_res_hd720(ArrayList devices, IResourceView iResourceView, string key)
		{
			return GPV_caplist_video_res_XXX(devices, iResourceView, key, SectionVideo.ResolutionEnum.HD720);
		}

		private static string GPV_caplist_video_res_hd1080(ArrayList devices, IResourceView iResourceView, string key)
		{
			return GPV_caplist_video_res_XXX(devices, iResourceView, key, SectionVideo.ResolutionEnum.HD1080);
		}

		/// <summary>
		/// Lowercase result, true only when every device reports IsHD.
		/// </summary>
		private static string GPV_caplist_video_res_hd(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "false";
			}

			foreach (IDevice device in devices)
			{
				if (!device.Capabilities.IsHD)
				{
					return "false";
				}
			}

			return "true";
		}

		/// <summary>
		/// A device qualifies only if it has a common capability list whose first video section
		/// supports the resolution. A device without the list, or with no video section, makes the
		/// answer "false"; later sections are never consulted.
		/// </summary>
		private static string GPV_caplist_video_res_XXX(ArrayList devices, IResourceView iResourceView, string key, SectionVideo.ResolutionEnum res)
		{
			if (devices.Count == 0)
			{
				return "false";
			}

			foreach (IDevice item in devices)
			{
				if (item.Capabilities.TryGetCommon(out ConfCapabilityList capList))
				{
					if (capList.sectionVideo.Count == 0)
					{
						return "false";
					}

					if (!((SectionVideo)(capList.sectionVideo[0])).IsResolution(res))
					{
						return "false";
					}
				}
				else
				{
					return "false";
				}
			}

			return "true";
		}

		private static string GPV_has_digitalinputs(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			// An empty key also gives False; otherwise every device needs at least one digital
			// input.
			if (key.Length == 0)
			{
				return "False";
			}

			foreach (IDevice item in devices)
			{
				if (item.Capabilities.DigitalInputCount < 1)
				{
					return "False";
				}
			}

			return "True";
		}

		private static string GPV_has_digitaloutputs(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			// Same rule as GPV_has_digitalinputs, applied to digital outputs.
			if (key.Length == 0)
			{
				return "False";
			}

			foreach (IDevice item in devices)
			{
				if (item.Capabilities.DigitalOutputCount < 1)
				{
					return "False";
				}
			}

			return "True";
		}

		private static string GPV_has_videoinputs(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			// Unlike the digital input and output variants, the key is not checked here; any
			// device reporting zero video inputs gives False.
			foreach (IDevice item in devices)
			{
				if (item.Capabilities.VideoInputCount == 0)
				{
					return "False";
				}
			}

			return "True";
		}

		private static string GPV_has_serialport(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "False";
			}

			// Every device must report a serial port for True.
			foreach (IDevice item in devices)
			{
				if (!item.Capabilities.SerialPort)
				{
					return "False";
				}
			}

			return "True";
		}

		private static string GPV_haveDifferentvideoinputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			// The passed devices only decide the empty case, which returns True; the count itself
			// comes from the resource view's target devices.
			if (devices.Count == 0)
			{
				return "True";
			}

			//if we are dragging a selection that isnt on the spot we are dragging on its not allowed to drop
			var valueContainer = new Int32ValueContainer();
			// In video input selection mode one fixed value is stored. Otherwise each target
			// device's count is fed into the container in turn, and MultipleValue decides the
			// answer.
			if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
			{
				//video inputs always have 1 count
				valueContainer.Value = 1;
			}
			else
			{
				foreach (var target in iResourceView.Targets.Devices)
				{
					valueContainer.Value = target.Capabilities.VideoInputCount;
				}
			}
			if (valueContainer.MultipleValue)
			{
				return "True";
			}
			return "False";
		}

		private static string GPV_truevideoinputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			// Cameras only affect this empty check; the count comes from the target devices, or is
			// fixed in video input mode as in GPV_haveDifferentvideoinputcount.
			if (iResourceView.Targets.Devices.Count() == 0 && iResourceView.Targets.Cameras.Count() == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			if (iResourceView.Targets.SelectionMode == TargetMode.VideoInputs)
			{
				//video inputs always has 1 count
				valueContainer.Value = 1;
			}
			else
			{
				foreach (var target in iResourceView.Targets.Devices)
				{
					valueContainer.Value = target.Capabilities.VideoInputCount;
				}
			}

			// "0" stands for both an empty view and a reported multiple value, so the caller
			// cannot tell the two apart.
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_videoinputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			// Each device's count is assigned to the container in turn. The result is "0" when the
			// container reports MultipleValue and otherwise its stored value; the following count
			// methods follow this pattern for other capabilities.
			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.VideoInputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_videooutputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.VideoOutputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_audioinputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.AudioInputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_audiooutputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.AudioOutputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_digitalinputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.DigitalInputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_digitaloutputcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			foreach (IDevice item in devices)
			{
				valueContainer.Value = item.Capabilities.DigitalOutputCount;
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_cameradatabilinxcount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			var valueContainer = new Int32ValueContainer();
			// A device without a common capability list is skipped and adds nothing to the
			// container, so the result reflects only devices that have one.
			foreach (IDevice item in devices)
			{
				if (item.Capabilities.TryGetCommon(out ConfCapabilityList capssm))
				{
					valueContainer.Value = capssm.CameraDataBilinxCount;
				}
			}

			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_ethcopperportscount(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return "0";
			}

			// An unsigned container is used because element 0 of this device value is read as a
			// UInt32 for each device.
			var valueContainer = new UInt32ValueContainer();

			RcpPlusValue rcpVal = null;
			foreach (IDevice item in devices)
			{
				rcpVal = item.GetDeviceValue((OpCode)0x0A290830u);
				valueContainer.Value = rcpVal.GetUInt32(0);
			}
			return valueContainer.MultipleValue ? "0" : valueContainer.Value.ToString();
		}

		private static string GPV_streams(ArrayList devices, IResourceView iResourceView, string key)
		{
			// The text form of whatever GetStreams returns for this selection.
			return GetStreams(devices, iResourceView, key).ToString();
		}

		private static string GPV_coderperstream(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return bool.FalseString;
			}

			// True only when every device is non-null, has RCPP capabilities and reports
			// IndividualEncoderOperationModeConfig equal to 1.
			var result = devices.Cast<IDevice>().All(d =>
				d != null && d.Capabilities.TryGetRcpp(out ConfDeviceCapabilities caps) && caps.IndividualEncoderOperationModeConfig == 1);

			return result.ToString();
		}

		private static string GPV_encoder_profiles_streams_vm(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return bool.FalseString;
			}

			// The list starts with 1 as the only option, so a selection that fails the check below
			// still gets "1=1".
			var possibleStreams = new List<int>() { 1 };

			var result = devices.Cast<IDevice>().All(d =>
				d != null && d.Capabilities.TryGetRcpp(out ConfDeviceCapabilities caps) && caps.IndividualEncoderOperationModeConfig == 1);

			if (result)
			{
				// The options 1 through the GetStreams count are added, and Distinct then removes
				// the extra 1. Example: 3 streams give 1,1,2,3, reduced to "1=1|2=2|3=3".
				var numStreams = (long)GetStreams(devices, iResourceView, key);

				for (int i = 1; i <= numStreams; i++)
				{
					possibleStreams.Add(i);
				}
			}

			possibleStreams = possibleStreams.Distinct().ToList();

			var sb = new System.Text.StringBuilder();
			foreach (var item in possibleStreams)
			{
				if (sb.Length != 0)
				{
					sb.Append("|");
				}
				sb.AppendFormat("{0}={0}", item);
			}

			return sb.ToString();
		}

		private static string GPV_h265NoBFrames(ArrayList devices, IResourceView iResourceView, string key)
		{
			if (devices.Count == 0)
			{
				return bool.FalseString;
			}

			RcpPlusValue rcpVal = null;

			//only cpp7.3 devices do not support b frames
			foreach (IDevice item in devices)
			{
				// Only CPP7_3 devices are inspected. The answer is True as soon as one of them
				// yields element 0 converting to 0x103, and False otherwise, including when no
				// device is on that platform.
				if (item.TypeInfo.Platform == DTPlatform.CPP7_3)
				{
					rcpVal = item.GetDeviceValue((OpCode)0x0A9C0830u);
					//only check second stream b frame count
					if (rcpVal != null && rcpVal.TryGetValue(0, out var tmp))
					{
						if (Convert.ToUInt32(tmp) == 0x103)
						{
							return (true).ToString();
						}
					}
				}
			}

			return (false).ToString();
		}

		/// <summary>
		/// Blurring with colors can only be done if device supports it
		/// </summary>
		/// <param name="devices"></param>
		/// <param name="iResourceView"></param>
		/// <param name="key"></param>
		/// <returns></returns>
		public static string GPV_supportBlurringColor(ArrayList devices, IResourceView iResourceView, string key)
		{
			//one result false for one device is enough
			if (devices.Count == 0)
			{
				return bool.FalseString;
			}

			// A device without RCPP capabilities fails, as does any BlurringFeatures value other
			// than Color, so only devices reporting exactly Color pass.
			foreach (IDevice device in devices)
			{
				if (!device.Capabilities.TryGetRcpp(out ConfDeviceCapabilities ccRcp))
				{
					return bool.FalseString;
				}
				if (ccRcp.BlurringFeatures != ConfDeviceCapabilities.BlurringFeaturesEn.Color)
				{
					return bool.FalseString;
				}
			}

			return bool.TrueString;
		}
	}
}
