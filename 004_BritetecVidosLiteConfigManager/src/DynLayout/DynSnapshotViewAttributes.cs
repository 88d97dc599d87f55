/*
 * The layout attributes of the
 * "snapshotview" element beyond the common ones in DynControls.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public static class DynSnapshotViewAttributes
	{
		public const string Encoder = "encoder";
		public const string FileRecording = "filerecording";
		public const string StreamSelector = "streamselector";
		public const string VideoButtons = "videobuttons";
		public const string RefreshInterval = "refreshinterval";
		public const string Overlay = "overlay";
		public const string RotateImage = "rotateimage";
		public const string RotateOverlay = "rotateoverlay";
	}
}
