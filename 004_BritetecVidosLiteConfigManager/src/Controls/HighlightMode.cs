namespace Britetec.VidosLite.ConfigManager.Controls
{
	/// <summary>
	/// Indicates the different highlighting modes
	/// </summary>
    public enum HighlightMode
	{
		/// <summary>
		/// Highlight config differences
		/// </summary>
		ConfigDifferences = 0x0001,

		/// <summary>
		/// Highlight translations
		/// </summary>
		Translations = 0x0002,
	}
}
