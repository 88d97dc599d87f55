/*
 * Names of layout attributes that the
 * snapshot view reads in SetAttribute (lower case, like the attribute names DynControl reads).
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public static class DynControls
	{
		public const string Width = "width";
		public const string Height = "height";
		public const string HeightMargin = "heightmargin";
		public const string Protectedenabled = "protectedenabled";
		public const string PauseVCA = "pausevca";
		public const string Mode = "mode";
		public const string Stream = "stream";
		public const string Autoconnect = "autoconnect";
		public const string TimeLine = "timeline";
		public const string ShowPtzButton = "showptzbutton";
	}
}
