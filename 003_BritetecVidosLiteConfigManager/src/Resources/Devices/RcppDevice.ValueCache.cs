/*
 * Keeps per-device caches of protocol values, keyed by tag code and by BiCom command string, and
 * answers reads, type-id queries, image and snapshot requests from them. BiCom reads go through
 * the shared m_biComValues map under a lock and are then queued to the device. The id helpers read
 * the cached device-type-ids value first and fall back to XmlDeviceDetails. LoadInitialValuesL1
 * and L11 issue their batch of reads and then hand over to ProcessReceivedInitialValues, or go
 * straight to LoadInitialValuesL2 when L1 has nothing to ask for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using Mivotra.Config.ConfigManager.Shared.Common;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Tree;
using Britetec.VidosLite.ConfigManager.Utility;
using Settings = Britetec.VidosLite.ConfigManager.Settings.Settings;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
	public partial class RcppDevice : Device
	{
		#region Public methods

		public override void ReadBiComValue(string cmd, object val, Mivotra.Config.ConfigManager.Shared.Enumerators.Byte.ByteOrder byteOrder, ValueOptions vo)
		{
			// After disposal the waiter is still released, with an error response, instead of
			// being left to time out.
			if (m_disposed)
			{
				SendShutdownError(vo);
				return;
			}
			// The options are filled in before the command is checked, so even the error response
			// below carries this device and the command id.
			vo.Device = this;
			vo.IsReadOperation = true;
			vo.CommandID = cmd;
			// Any command shorter than 17 characters or without the "bicom:" prefix is rejected
			// with a null value and a logged error.
			if ((cmd.Length < 17) || (!cmd.StartsWith("bicom:")))
			{
				SendValueResponse(vo, null);
				LogNetBiCom(LoggingType.BiComValueError, cmd, vo, "Corrupt BiCom command.");
				return;
			}
			BiComValue brsValue = null;
			// The lookup and insert run under one lock, so two concurrent reads of the same
			// command share a single cached BiComValue.
			lock (m_biComValues)
			{
				brsValue = (BiComValue)m_biComValues[cmd];
				if (brsValue == null)       // create BiCom value on the fly
				{
					brsValue = new BiComValue(cmd, this);
					m_biComValues.Add(cmd, brsValue);
				}
				else
				{
					brsValue.SetOperation(cmd);
				}
			}
			// The data type is parsed again on every call, so a reused entry follows the type
			// encoded in the current command string.
			brsValue.SetDataType(BiComValue.ParseDataType(cmd));
			LogNetBiCom(LoggingType.BiComRequest, cmd, vo, val);
			// The parsed RND value is the queue key passed with the command bytes, which are built
			// from the value, byte order and data type.
			ushort iRND = BiComValue.ParseRND(cmd, vo);
			QueueBicomCommand(iRND, BiComValue.GetCmdArr(cmd, val, byteOrder, brsValue.GetDataType()), vo);
		}

		public void SendBroadcastRcpPlusCommand(ushort command, byte[] payload)
		{
			// A null payload sends the command with an empty stream.
			RcpOutputStream rcpOStream = new RcpOutputStream();
			if (payload != null)
			{
				rcpOStream.write(payload, 0, payload.Length);
			}
			// The command is sent through the network scanner, addressed by this device's MAC
			// address rather than by a connection.
			NetworkScanner.setCommand(NetUtil.GetByteArrMacAddress(MacAddress), command, rcpOStream);
		}

		public override T GetDeviceValue<T>(ushort tagCode, ushort numDescr)
		{
			// A missing tag, a missing descriptor or a stored value of another type all give
			// default(T); for example a ushort stored value read as int returns 0.
			RcpPlusValue rcpPlusValue = (RcpPlusValue)m_rcpPlusValues[tagCode];
			if (rcpPlusValue == null)
			{
				return default(T);
			}
			if (rcpPlusValue.TryGetValue(numDescr, out object val) && val is T)
			{
				return (T)val;
			}
			return default(T);
		}

		public override RcpPlusValue GetDeviceValue(ushort tagCode)
		{
			RcpPlusValue rcpPlusValueTag = (RcpPlusValue)m_rcpPlusValues[tagCode];
			return rcpPlusValueTag;
		}

		public static ushort OpCodeConvert(OpCode opCode)
		{
			// Keeps only the upper 16 bits; for example 0x0BE90000 becomes 0x0BE9, which is 3049.
			return ((ushort)(((uint)opCode & 0xFFFF0000) >> 16));
		}

		public override RcpPlusValue GetDeviceValue(OpCode opCode)
		{
			RcpPlusValue rcpPlusValueTag = (RcpPlusValue)m_rcpPlusValues[OpCodeConvert(opCode)];
			// Unlike the tag overload, this one never returns null: a missing value is created and
			// cached under its own TagCode.
			if (rcpPlusValueTag == null)
			{
				rcpPlusValueTag = new RcpPlusValue(opCode, this);
				m_rcpPlusValues[rcpPlusValueTag.TagCode] = rcpPlusValueTag;
			}
			return rcpPlusValueTag;
		}

		public override BiComValue GetBiComValue(string opCode)
		{
			// The entry is looked up by the op-code part of the command; a new value made on a
			// miss is returned but not added to m_biComValues.
			BiComValue cmd = (BiComValue)m_biComValues[BiComValue.GetOpCodeString(opCode)];
			if (cmd == null)
			{
				cmd = new BiComValue(opCode, this);
			}
			return cmd;
		}

		public override string GetHwSwKey()
		{
			// The checks run in order and the first match decides the key, so a BarcoAgent device
			// gets its fixed key whatever its versions are.
			DeviceType type = Type;
			if (type == DeviceType.BarcoAgent)
			{
				return "BarcoRCPAgent";
			}
			if (HWVersion.Length != 8) //some camera like IP Dynamic are not supporting HW version
			{
				return string.Empty;
			}
			if (TypeInfo.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
			{
				// The JSON type scheme builds the key from platform version, device class as a
				// character, product id and software version.
				return string.Format("p{0}{1}i{2}-sw{3}", TypeInfo.PlatformVersion, (char)TypeInfo.DeviceClass, TypeInfo.ProductID, SWVersion);
			}
			if (TypeInfo.Protocol.HasFlag(DTProtocol.BiCom) && m_biComDeviceProperties != null)
			{
				return "hw" + HWVersion + "-sw" + SWVersion + "-type" + m_biComDeviceProperties.TypeStringAsciiHex;
			}
			return "hw" + HWVersion + "-sw" + SWVersion;
		}

		public override ushort GetVideoCoderId(ushort line, int streamID)
		{
			if (m_deviceCapability == null)
			{
				return 0;
			}
			// Stream ids are 1-based; 0 has no coder.
			if (streamID == 0)
			{
				return 0;
			}
			int sid = streamID;
			foreach (SectionVideo section in m_deviceCapability.sectionVideo)
			{
				if (section.InputNo == line)
				{
					sid--;
					if (sid == 0)
					{
						return section.Identifier;
					}
				}
			}
			return 0;
		}

		public ushort GetVideoLineOfCoder(ushort coderId)
		{
			if (m_deviceCapability == null)
			{
				return 0;
			}
			if (coderId == 0)
			{
				return 0;
			}
			foreach (SectionVideo section in m_deviceCapability.sectionVideo)
			{
				if (section.Identifier == coderId)
				{
					return section.InputNo;
				}
			}
			return 0;
		}

		public override Task<IDisposable> Stream(int line, int stream, Action<byte[]> receiveFrame, CancellationToken cancellationToken)
		{
			ISubDevice camera;
			if (m_cameras.TryGetValue(line, out camera))
			{
				// A line with no camera throws; the stream's coder is taken from the capability
				// sections.
				byte coderId = (byte)GetVideoCoderId((ushort)line, stream);
				return Task.FromResult<IDisposable>(new RtpStreamer(camera, coderId, true, receiveFrame, cancellationToken));
			}
			throw new Exception(string.Format("No camera found for line {0}", line));
		}
		#endregion

		#region Private methods

		private bool SetRcppValue(RcpPlusValue rcppValue, RcpHeader hdr, IRTRcpInputStream ris, ValueOptions vo)
		{
			try
			{
				// Each value is read with the reader that matches the cached data type and stored
				// under the header's descriptor number.
				switch (rcppValue.DataType)
				{
					case RcppDataType.Flag:
						rcppValue.SetValue(hdr.num, ris.readFlag());
						break;
					case RcppDataType.TOctet:
						rcppValue.SetValue(hdr.num, ris.readOctet());
						break;
					case RcppDataType.TWord:
						rcppValue.SetValue(hdr.num, ris.readUShort());
						break;
					case RcppDataType.TInt:
						rcppValue.SetValue(hdr.num, ris.readInt());
						break;
					case RcppDataType.TDWord:
						rcppValue.SetValue(hdr.num, ris.readULong());
						break;
					case RcppDataType.POctet:
						// Variable-length octet data takes every byte still left in the stream.
						int len = ris.available();
						byte[] buf = new byte[len];
						ris.read(buf, 0, len);
						rcppValue.SetValue(hdr.num, buf);
						break;
					case RcppDataType.PString:
						rcppValue.SetValue(hdr.num, ris.readString());
						break;
					case RcppDataType.PUnicode:
						rcppValue.SetValue(hdr.num, ris.readWString());
						break;
					default:
						// An unknown data type returns false without sending an event or logging.
						return false;
				}
			}
			catch
			{
				// A failed read still releases the waiter, with an error message, and is logged as
				// a value error.
				vo.ErrorMessage = "Error reading response payload";
				SendRcpPlusEvent(hdr, vo);
				LogNet(LoggingType.ProductValueError, hdr, null, vo);
				return false;
			}
			return true;
		}

		private bool SetRcppValueToNull(RcpPlusValue rcppValue, RcpHeader hdr, ValueOptions vo)
		{
			// Only this descriptor's entry is removed; other descriptors of the tag stay cached.
			rcppValue.Remove(hdr.num);
			return true;
		}
		#endregion


		#region LoadInitialValues

		public void SetBicomFrontendID(ushort cameraFrontendID)
		{
			if (m_shutdown)
			{
				return;
			}
			// Ids 37 through 63 are handled as 0, the same as having no camera frontend.
			if (cameraFrontendID >= 37 && cameraFrontendID <= 63)
			{
				cameraFrontendID = 0;
			}
			BiComDeviceProperties biComDeviceProperties;
			// Without BiCom capabilities a properties object is built from the device type and
			// kept for GetHwSwKey.
			if (!Capabilities.TryGetBiCom(out biComDeviceProperties)) //no capabilities available
			{
				biComDeviceProperties = new BiComDeviceProperties(Type);
				m_biComDeviceProperties = biComDeviceProperties;
			}
			BiComValue bicomVal = GetBiComValue("bicom:0002010001us");
			// The value is written, and a Type change raised, only when the id differs from the
			// cached one.
			if (bicomVal == null || bicomVal.GetUInt16() != cameraFrontendID)
			{
				byte[] buf = new byte[2];
				// The id is split with the high byte first, each byte masked with
				// AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS.
				buf[0] = (byte)((cameraFrontendID >> 8) & AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS);
				buf[1] = (byte)(cameraFrontendID & AUTH_LEVEL_COMMAND_SPECIFIC_RIGHTS);
				AddBiComValueSilent("bicom:0002010001us", buf);
				biComDeviceProperties.SetType(cameraFrontendID);
				SendPropertyChangedEvent(new DBProperty[] { DBProperty.Type });
			}
			// A zero id sets the warning; the warning is cleared only on a change from 0 to a
			// non-zero id.
			if (cameraFrontendID == 0)
			{
				SetMessage(Device.MessageType.Warning, MSG_CameraFrontendNotAvailable);
			}
			else if (m_cameraFrontendIDOld == 0)
			{
				SetMessage(Device.MessageType.Warning, null); //Delete MSG_CameraFrontendNotAvailable
			}
			m_cameraFrontendIDOld = cameraFrontendID;
		}

		public override Task<Image> GetDeviceImage(CancellationToken cancellationToken)
		{
			// Cached bytes are converted into a new Image on each call, so every caller gets its
			// own instance.
			if (s_deviceImages.TryGetValue(Type, out var cachedBytes))
			{
				return Task.FromResult((Image) new ImageConverter().ConvertFrom(cachedBytes));
			}

			var tcs = new TaskCompletionSource<Image>();

			// Shared by both paths below, so the task completes through one place whichever way
			// the photo name was found.
			Action<string, bool> loadPicture = (photoPath, defaultImage) =>
			{
				if (string.IsNullOrEmpty(photoPath))
				{
					tcs.SetException(new Exception("No photo available"));
					return;
				}
				if (!photoPath.StartsWith("/"))
				{
					photoPath = "/" + photoPath;
				}
				HttpClient.SendAsync(photoPath, null, (response) =>
				{
					try
					{
						if (response.Error)
						{
							throw new Exception(response.ErrorMessage);
						}
						else if (response.Completed)
						{
							using (var memoryStream = new MemoryStream())
							{
								response.Stream.CopyTo(memoryStream);
								response.Stream.Close();
								var bytes = memoryStream.ToArray();
								if (WebImageLoader.InvalidImageTypes.Contains(WebImageLoader.ImageCheck(bytes)))
								{
									throw new InvalidDataException();
								}

								var image = (Image) new ImageConverter().ConvertFrom(bytes);

								tcs.SetResult(image);

								// Default images are not cached, so a later call can still find
								// the device's own photo.
								if (!defaultImage)
								{
									// cache photo for next use
									s_deviceImages.AddOrUpdate(Type, bytes, (key, oldValue) => bytes);
								}
							}
						}
					}
					catch (OperationCanceledException)
					{
						tcs.TrySetCanceled();
					}
					catch (Exception e)
					{
						tcs.SetException(e);
					}
				});
			};

			// load device photo defined in photos.json
			if (SWVersionInt >= 1904)
			{
				HttpDownloadStringAsync(new DeviceValueRequest("/js/photos.json",
					new ValueOptions(new ValueResponseEvent(delegate (string id, object val, ValueOptions vo)
					{
						var photoName = val != null ? PhotosMap.GetPhotoName(val.ToString(), this) : PhotosMap.GetDefaultName(this);
						loadPicture(photoName, val == null);
					}))));
			}
			else
			{
				loadPicture(PhotosMap.GetDefaultName(this), true);
			}

			return tcs.Task;
		}

		public override string GetSnapshotURL(int videoInput, string quality = "", bool vcd = true)
		{
			string http = HttpUrl;
			// A trailing slash is added once, so the snapshot path joins without doubling it.
			if (!http.EndsWith("/"))
			{
				http = http + "/";
			}

			// This type always asks for the any-frame snapshot at size M and ignores the quality
			// and overlay options.
			if (Type == DeviceType.Barco_NAC_NCN) //workaround autoDome barco hack: udpates not every second
			{
				return http + "snap_any.jpg?JpegCam=" + videoInput + "&JpegSize=M";
			}
			else
			{
				string urlSnap = http + "snap.jpg?JpegCam=" + videoInput;
				if (!string.IsNullOrEmpty(quality))
				{
					// An empty quality leaves the size out; for input 1 and quality "L" the URL
					// ends in "snap.jpg?JpegCam=1&JpegSize=L".
					urlSnap = urlSnap + "&JpegSize=" + quality;
				}
				if (vcd && Settings.Settings.RenderVCD)
				{
					if (urlSnap.Contains(".jpg?")) urlSnap += "&VCAOverlay=1";
					else urlSnap += "?VCAOverlay=1";
				}
				return urlSnap;
			}
		}

		public override uint GetVariantIdOrSubmodelType()
		{
			var result = 0u;

			// The hardware version is parsed as ASCII hex to pick how the variant id is read.
			var hwVersionInt = Ut.ParseAsciiHex(HWVersion, 0, 0);
			if (IsStorageManagerFamilyT(hwVersionInt))
			{
				var rcppValue = GetDeviceValue(OpCode.c_VideoMeasuringStationVariant);
				result = rcppValue.GetUInt32(0);
				if (result == 0 && XmlDeviceDetails != null)
				{
					result = XmlDeviceDetails.VariantID;
				}
			}
			else
			{
				var rcppValue = GetDeviceValue(OpCode.c_DeviceTypeIds);
				var buf = rcppValue.GetByteArray(0);
				// Only a buffer of exactly 12 bytes is used; the variant id is the 32-bit value at
				// byte 4, and 0 falls back to XmlDeviceDetails.
				if (buf != null && (buf.Length == 12))
				{
					result = ConvertArray.ToUInt32(buf, 4);
				}
				if (result == 0 && XmlDeviceDetails != null)
				{
					result = XmlDeviceDetails.VariantID;
				}
			}
			return result;
		}

		public void GetDeviceTypeIDs(out uint productID, out uint variantID)
		{
			productID = 0;
			variantID = 0;
			var hwVersionInt = Ut.ParseAsciiHex(HWVersion, 0, 0);
			// For this family only the variant id is set; the product id stays 0.
			if (IsStorageManagerFamilyT(hwVersionInt))
			{
				var rcppValue = GetDeviceValue(OpCode.c_VideoMeasuringStationVariant);
				variantID = rcppValue.GetUInt32(0);
				if (variantID == 0 && XmlDeviceDetails != null)
				{
					variantID = XmlDeviceDetails.VariantID;
				}
				return;
			}
			var rcppValue1 = GetDeviceValue(OpCode.c_DeviceTypeIds);
			var buf = rcppValue1.GetByteArray(0);
			if (buf != null && (buf.Length == 12))
			{
				productID = ConvertArray.ToUInt32(buf, 0);
				variantID = ConvertArray.ToUInt32(buf, 4);
			}

			// Each id falls back to XmlDeviceDetails on its own, so a device value can supply one
			// id while the other comes from the XML.
			if (XmlDeviceDetails != null)
			{
				if (productID == 0)
				{
					productID = XmlDeviceDetails.ProductID;
				}
				if (variantID == 0)
				{
					variantID = XmlDeviceDetails.VariantID;
				}
			}
		}

		public bool TryGetDeviceTypeIDs(out uint productID, out uint variantID, out uint frontendFamilyID)
		{
			productID = 0;
			variantID = 0;
			frontendFamilyID = 0;
			var rcppValue = GetDeviceValue(OpCode.c_DeviceTypeIds);
			var buf = rcppValue.GetByteArray(0);
			// Unlike the two readers above, this accepts any buffer of 12 or more bytes and then
			// reads three 32-bit ids at offsets 0, 4 and 8.
			if (buf == null || (buf.Length < 12))
			{
				return TryGetDeviceTypeIDsFromXmlDeviceDetails(out productID, out variantID, out frontendFamilyID);
			}
			productID = ConvertArray.ToUInt32(buf, 0);
			variantID = ConvertArray.ToUInt32(buf, 4);
			frontendFamilyID = ConvertArray.ToUInt32(buf, 8);
			return true;
		}

		/// <summary>
		/// Requests device type ids
		/// </summary>
		/// <param name="cancellationToken"></param>
		/// <returns>(product ID, variant ID, BiCom ID), or throws exception, e.g. TimeoutException, InvalidDatatTypeException</returns>
		public async Task<(uint productID, uint variantID, uint frontendFamilyID)> GetDeviceTypeIDsAsync(CancellationToken cancellationToken)
		{
			// Cached XML details are used without asking the device, so no request is made when
			// they exist.
			if (TryGetDeviceTypeIDsFromXmlDeviceDetails(out var productId, out var variantId, out var bicomId))
			{
				return (productId, variantId, bicomId);
			}
			// Any payload shorter than 12 bytes, including null, throws instead of returning
			// partial ids.
			var payload = await DoRcppRequest((uint)OpCode.c_DeviceTypeIds, 0, null, cancellationToken);
			if (payload == null || (payload.Length < 12))
			{
				throw new InvalidDatatTypeException();
			}
			productId = ConvertArray.ToUInt32(payload, 0);
			variantId = ConvertArray.ToUInt32(payload, 4);
			bicomId = ConvertArray.ToUInt32(payload, 8);
			return (productId, variantId, bicomId);
		}

		private bool TryGetDeviceTypeIDsFromXmlDeviceDetails(out uint productID, out uint variantID, out uint frontendFamilyID)
		{
			productID = 0;
			variantID = 0;
			frontendFamilyID = 0;
			// All three ids stay 0 when it returns false.
			if (XmlDeviceDetails == null)
			{
				return false;
			}

			productID = XmlDeviceDetails.ProductID;
			variantID = XmlDeviceDetails.VariantID;
			frontendFamilyID = XmlDeviceDetails.BicomID;
			return true;
		}

		private void LoadInitialValuesL1()
		{
			// The flag stays set while the reads are issued and is cleared before
			// ProcessReceivedInitialValues runs.
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_loadInitialValuesLevel = 1;
			int requestCount = 0;
			// The device-info read is asked for only by the listed kinds of device, each from its
			// own software version on.
			if ((SWVersionInt > 1376 && TypeInfo.IsFirmware)
				|| (IsStorageManagerFamily && SWVersionInt >= 1024)
				|| (TypeInfo.FeatureSet.HasFlag(DeviceFeature.Decoder) && SWVersionInt >= 4368))
			{
				ReadDeviceValue(OpCode.c_DeviceInfo, 0, GetValueOption());
				requestCount++;
			}
			if (TypeInfo.IsFirmware
				|| (Type == DeviceType.VideoRecorder && SWVersionInt >= 1024)
				|| (Type == DeviceType.VideoRecorderNetwork && SWVersionInt >= 1024)
				|| (Type == DeviceType.VideoRecorderHybrid && SWVersionInt >= 1024))
			{
				// The capability list is read again only in load mode 0 or while no capability has
				// been parsed.
				if (m_loadInitialValuesMode == 0 || m_deviceCapability == null)
				{
					ReadDeviceValue(OpCode.c_CapabilityList, 0, GetValueOption());
					requestCount++;
				}
			}
			m_waitForAllInitialValuesSend = false;
			// With no reads issued there is nothing to wait for, so loading goes straight on to
			// level 2.
			if (requestCount == 0)
			{
				LoadInitialValuesL2();
				return;
			}
			ProcessReceivedInitialValues();
		}

		private void LoadInitialValuesL11()
		{
			// Level 11 issues a single read, the extended device info, under the same flag
			// sequence as level 1.
			m_waitForAllInitialValuesSend = true;
			m_initialValuesState = InitialValuesState.Loading;
			m_loadInitialValuesLevel = 11;
			ReadDeviceValue(OpCode.c_ExtendedDeviceInfo, 0, GetValueOption());
			m_waitForAllInitialValuesSend = false;
			ProcessReceivedInitialValues();
		}
		#endregion
	}
}
