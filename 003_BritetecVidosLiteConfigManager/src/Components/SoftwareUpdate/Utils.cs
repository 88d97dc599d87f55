/*
 * Reads a camera's firmware version and type identity over RCP+ requests and maps its platform to
 * the package repository's CameraPlatform. Both public async methods log RCP, data-type and
 * cancellation failures with the camera's URL ID, then rethrow them unchanged. An unreadable
 * version or an unknown platform also ends in an exception instead of a default value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Mivotra.Config.ConfigManager.WebAppsHost.Exceptions;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Logging;
using Mivotra.PackageRepository.Client.Generated.Model;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Components.SoftwareUpdate
{
	internal class Utils
	{
		/// <summary>
		/// One-to-one translation of device platforms. A platform missing here, such as CPP14,
		/// resolves to Undefined through TryGetValue unless it is handled separately.
		/// </summary>
		internal static readonly Dictionary<DTPlatform, CameraPlatform> PlatformMapping = new Dictionary<DTPlatform, CameraPlatform>()
		{
			{ DTPlatform.CPP3, CameraPlatform.CPP3 },
			{ DTPlatform.CPP4, CameraPlatform.CPP4 },
			{ DTPlatform.CPP5, CameraPlatform.CPP5 },
			{ DTPlatform.CPP6, CameraPlatform.CPP6 },
			{ DTPlatform.CPP7, CameraPlatform.CPP7 },
			{ DTPlatform.CPP7_3, CameraPlatform.CPP7p3 },
			{ DTPlatform.CPP_ENC, CameraPlatform.CPPENC },
			{ DTPlatform.CPP13, CameraPlatform.CPP13 },
			{ DTPlatform.CPP15, CameraPlatform.CPP15 },
			{ DTPlatform.CPP16, CameraPlatform.CPP16 }
			// note: there is no mapping for CPP14; see GetCpp14SubPlatform below
		};

		internal const CameraPlatform UnknownPlatform = CameraPlatform.Undefined;

		/// <summary>
		/// CPP14 devices are told apart by their platform subtype string. The first three cases
		/// match by prefix, so CPP14.2 followed by more text still maps, while CPP14M must match
		/// exactly. Null, empty or any other value gives Undefined.
		/// </summary>
		private static CameraPlatform GetCpp14SubPlatform( string subtype )
		{
			if( string.IsNullOrEmpty( subtype ) )
			{
				return UnknownPlatform;
			}
			if ( subtype.StartsWith( "CPP14.1" ) )
			{
				return CameraPlatform.CPP14p1;
			}
			if ( subtype.StartsWith( "CPP14.2" ) )
			{
				return CameraPlatform.CPP14p2;
			}
			if ( subtype.StartsWith( "CPP14.3" ) )
			{
				return CameraPlatform.CPP14p3;
			}
			if ( subtype.Equals( "CPP14M" ) )
			{
				return CameraPlatform.CPP14M;
			}
			return UnknownPlatform;
		}

		/// <summary>
		/// Accepts only exactly eight decimal digits, read as four two-digit fields. Anything else
		/// returns null so the caller can report the raw string.
		/// </summary>
		private static string ConvertNumericVersionToString(string numericVersion)
		{
			if (string.IsNullOrEmpty(numericVersion) || ( numericVersion.Length != 8))
			{
				return null;
			}

			uint num;
			if (!uint.TryParse(numericVersion, out num))
			{
				return null;
			}

			// numeric version string, e.g. 01010907
			var B0 = numericVersion.Substring(0, 2);//01
			var B1 = numericVersion.Substring(2, 2);//01
			var B2 = numericVersion.Substring(4, 2);//09
			var B3 = numericVersion.Substring(6, 2);//07

			// The first two fields form the patch number, with the second as the hundreds, and the
			// last two give major and minor. For example, 01010907 gives patch 1 + 1*100 = 101,
			// major 9, minor 7, so 9.7.101.
			int patch = int.Parse(B0) + (int.Parse(B1) * 100);
			int major = int.Parse(B2);
			int minor = int.Parse(B3);
			return string.Format("{0}.{1}.{2}", major, minor, patch);

		}

		public async static Task<string> GetCurrentFirmwareVersion( RcppDevice rcppDevice, CancellationToken cancellationToken )
		{
			try
			{
				var versionBytes = await rcppDevice.DoRcppRequest( 0x2F1030u, 0, null, cancellationToken );

				// The reply is ASCII text that may be padded with NUL characters, which are
				// trimmed before parsing.
				var version = System.Text.Encoding.ASCII.GetString( versionBytes, 0, versionBytes.Length ).Trim( '\0' );

				Version version2;
				// A reply that already parses as a dotted version is returned as received. Only
				// otherwise is the eight-digit numeric form tried.
				if ( Version.TryParse( version, out version2 ) )
				{
					return version;
				}

				string asciiVersion = ConvertNumericVersionToString( version );
				if (asciiVersion != null && Version.TryParse(asciiVersion, out version2))
				{
					return asciiVersion;
				}

				CmLog.Log(LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: Version string '" + version + "' is not a valid version format.");
				throw new InvalidDatatTypeException();
			}
			catch ( RcppException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with RcppException: " + e.Message );
				throw;
			}
			catch ( InvalidDatatTypeException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: " + e.Message );
				throw;
			}

			catch ( OperationCanceledException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with OperationCanceledException: " + e.Message );
				throw;
			}
		}

		/// <summary>
		/// Returns the type ID, the hardware type ID and the platform. The platform is taken from
		/// rcppDevice.TypeInfo, not from the returned IDs, and is looked up after the ID request
		/// succeeds.
		/// </summary>
		public async static Task<ValueTuple<uint, uint, CameraPlatform>> ResolveDeviceInfo( RcppDevice rcppDevice, CancellationToken cancellationToken )
		{
			uint typeID, hwTypeID, swTypeID;
			CameraPlatform platform = CameraPlatform.Undefined;
			try
			{
				var ids = await rcppDevice.GetDeviceTypeIDsAsync( cancellationToken );
				typeID = ids.Item1;
				hwTypeID = ids.Item2;
				swTypeID = ids.Item3;
			}
			catch ( RcppException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with RcppException: " + e.Message );
				throw;
			}
			catch ( InvalidDatatTypeException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with InvalidDatatTypeException: " + e.Message );
				throw;
			}

			catch ( OperationCanceledException e )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " failed with OperationCanceledException: " + e.Message );
				throw;
			}

			if ( rcppDevice.TypeInfo.Platform == DTPlatform.CPP14 )
			{
				platform = GetCpp14SubPlatform( rcppDevice.TypeInfo.PlatformSubType );
			}
			else
			{
				PlatformMapping.TryGetValue( rcppDevice.TypeInfo.Platform, out platform );
			}

			// Undefined here covers a missing mapping, an unrecognized CPP14 subtype and an empty
			// subtype. It is turned into an exception instead of being returned.
			if ( platform == CameraPlatform.Undefined )
			{
				CmLog.Log( LoggingCategory.Error, "Resolving of camera " + rcppDevice.URL.ID + " Platform of device is unknown" );
				throw new InvalidOperationException( "Platform of device " + rcppDevice.URL.ID + " is unknown" );
			}

			return new ValueTuple<uint, uint, CameraPlatform>( typeID, hwTypeID, platform );
		}
	}
}
