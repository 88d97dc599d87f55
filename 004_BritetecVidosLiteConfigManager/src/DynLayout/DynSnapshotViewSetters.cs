/*
 * The keys the snapshot view takes in
 * Set (capitalised like DynControl's own keys).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public static class DynSnapshotViewSetters
	{
		public const string URL = "URL";
		public const string Connect = "Connect";
		public const string Disconnect = "Disconnect";
		public const string Config = "Config";
	}
}
