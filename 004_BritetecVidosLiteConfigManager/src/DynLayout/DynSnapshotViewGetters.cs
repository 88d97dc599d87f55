/*
 * The keys the snapshot view answers
 * in Get (capitalised like DynControl's own keys "Value", "Visible").
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public static class DynSnapshotViewGetters
	{
		public const string VCAConfig = "VCAConfig";
		public const string Device = "Device";
		public const string LiveVideo = "LiveVideo";
	}
}
