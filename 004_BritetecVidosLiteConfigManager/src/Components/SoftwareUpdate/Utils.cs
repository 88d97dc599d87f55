/*
 * Turns what an RCPP camera reports into the values used to look up firmware packages.
 * GetCurrentFirmwareVersion reads a version string from the camera. It accepts the string either
 * as a dotted version or as an eight-digit numeric form, which ConvertNumericVersionToString
 * rewrites. ResolveDeviceInfo combines the device's family and type numbers with a
 * package-repository platform, taken from PlatformMapping or, for CPP14 devices, from the platform
 * subtype. Both methods log RCPP, data-type and cancellation failures with the camera's URL ID and
 * rethrow them, so callers must handle these exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using System.Threading.Tasks;
using System.Threading;
using Mivotra.PackageRepository.Client.Generated.Model;
using CameraPlatform = Mivotra.PackageRepository.Client.Generated.Model.CameraPlatform;


namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
	/// <summary>
	/// Utility class and constants for SoftwareUpdate package.
	/// </summary>
	internal class Utils
	{
		internal const CameraPlatform UnknownPlatform = CameraPlatform.Unknown;

		/// <summary>
		/// Mapping from RCPP Wrapper DTPlatform to Download Interface CameraPlatform for non CPP14 platforms
		/// </summary>
		internal static readonly Dictionary<DTPlatform, Mivotra.PackageRepository.Client.Generated.Model.CameraPlatform> PlatformMapping =
			new Dictionary<DTPlatform, Mivotra.PackageRepository.Client.Generated.Model.CameraPlatform>
			{
				{ DTPlatform.CPP3, CameraPlatform.CPP3},
				{ DTPlatform.CPP4, CameraPlatform.CPP4},
				{ DTPlatform.CPP5, CameraPlatform.CPP5},
				{ DTPlatform.CPP6, CameraPlatform.CPP6},
				{ DTPlatform.CPP7, CameraPlatform.CPP7},
				{ DTPlatform.CPP7_3, CameraPlatform.CPP73},
				{ DTPlatform.CPP_ENC, CameraPlatform.CPPENC},
				{ DTPlatform.CPP13, CameraPlatform.CPP13},
				{ DTPlatform.CPP15, CameraPlatform.CPP15},
				{ DTPlatform.CPP16, CameraPlatform.CPP16},
			};

		/// <summary>
		/// Matches the subtype by case-sensitive prefix, so "CPP14.2" followed by anything gives
		/// CPP142, while CPP14M must match exactly; null, empty or any other subtype gives
		/// Unknown.
		/// </summary>
		static CameraPlatform GetCpp14SubPlatform(string subtype)
		{
			if (string.IsNullOrEmpty(subtype))
				return CameraPlatform.Unknown;

			if (subtype.StartsWith("CPP14.1"))
				return CameraPlatform.CPP141;
			if (subtype.StartsWith("CPP14.2"))
				return CameraPlatform.CPP142;
			if (subtype.StartsWith("CPP14.3"))
				return CameraPlatform.CPP143;
			if (subtype.Equals("CPP14M"))
				return CameraPlatform.CPP14M;

			return CameraPlatform.Unknown;
		}
		/// <summary>
		/// Accepts only eight characters that parse as an unsigned integer and reads them as four
		/// two-digit pairs; the first pair plus a hundred times the second becomes the last
		/// component. For "12345678" the pairs are 12, 34, 56 and 78, so major is 12 + 3400 = 3412
		/// and the result is "56.78.3412"; any other input gives null.
		/// </summary>
		private static string ConvertNumericVersionToString(string numericVersion)
		{
			if (string.IsNullOrEmpty(numericVersion))
			{
				return null;
			}

			if (numericVersion.Length != 8)
			{
				return null;
			}

			if (!uint.TryParse(numericVersion, out _))
			{
				return null;
			}

			string p0 = numericVersion.Substring(0, 2);
			string p1 = numericVersion.Substring(2, 2);
			string p2 = numericVersion.Substring(4, 2);
			string p3 = numericVersion.Substring(6, 2);

			int majorValue = int.Parse(p0) + (int.Parse(p1) * 100);
			int minorValue = int.Parse(p2);
			int patchValue = int.Parse(p3);

			return $"{minorValue}.{patchValue}.{majorValue}";
		}
		/// <summary>
		/// Reads the current firmware version of the camera
		/// </summary>
		/// <param name="rcppDevice">RCPP camera</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <returns>Firmware version string</returns>
		public static async Task<string> GetCurrentFirmwareVersion(RcppDevice rcppDevice, CancellationToken cancellationToken)
		{
			try
			{
				// The reply is raw bytes holding ASCII text, padded with NUL characters that are
				// trimmed before parsing.
				var data = await rcppDevice.DoRcppRequest(3084336u, 0, null, cancellationToken);
				var version = System.Text.Encoding.ASCII.GetString(data, 0, data.Length).Trim('\0');

				// A reply that already parses as System.Version is returned unchanged; only
				// otherwise is the numeric form tried.
				if (Version.TryParse(version, out _))
				{
					return version;
				}
				else
				{
					var version1 = ConvertNumericVersionToString(version);
					if (version1 != null
						&& Version.TryParse(version1, out _))
					{
						return version1;
					}
					else
					{
						// The exception thrown here is caught by the InvalidDatatTypeException
						// handler below, so it is logged a second time before it leaves the
						// method.
						CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: " + $"Version string '{version}' is not a valid version format.");
						throw new InvalidDatatTypeException();
					}
				}
			}
			catch (RcppException re)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with RcppException: " + re.Message);
				throw;
			}
			catch (InvalidDatatTypeException idtex)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: " + idtex.Message);
				throw;
			}
			catch (OperationCanceledException oce)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with OperationCanceledException: " + oce.Message);
				throw;
			}

		}
		/// <summary>
		/// Returns the tuple only when the platform is known; an unknown platform ends in
		/// InvalidOperationException, which, unlike the request errors, is not caught and logged by
		/// a handler here.
		/// </summary>
		public static async Task<(uint DeviceFamily, uint TypeNumber, Mivotra.PackageRepository.Client.Generated.Model.CameraPlatform CameraPlatform)>
			ResolveDeviceInfo(RcppDevice rcppDevice, CancellationToken cancellationToken)
		{
			uint deviceFamily;
			uint typeNumber;
			Mivotra.PackageRepository.Client.Generated.Model.CameraPlatform cameraPlatform = CameraPlatform.Unknown;
			try
			{

				(deviceFamily, typeNumber, _) = await rcppDevice.GetDeviceTypeIDsAsync(cancellationToken);
			}
			catch (RcppException re)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with RcppException: " + re.Message);
				throw;
			}
			catch (InvalidDatatTypeException idtex)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: " + idtex.Message);
				throw;
			}
			catch (OperationCanceledException oce)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with OperationCanceledException: " + oce.Message);
				throw;
			}

			// CPP14 is split into variants by subtype, which is why it is kept out of
			// PlatformMapping.
			if (rcppDevice.TypeInfo.Platform == DTPlatform.CPP14)
			{
				cameraPlatform = GetCpp14SubPlatform(rcppDevice.TypeInfo.PlatformSubType);
			}
			else
			{
				// A miss leaves cameraPlatform at the enum's default value, replacing the Unknown
				// set above.
				PlatformMapping.TryGetValue(rcppDevice.TypeInfo.Platform, out cameraPlatform);
			}
			if (cameraPlatform == CameraPlatform.Unknown)
			{
				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " Platform of device is unknown");
				throw new InvalidOperationException("Platform of device " + rcppDevice.URL.ID + " is unknown");
			}

			return (deviceFamily, typeNumber, cameraPlatform);
		}
	}
}
