namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Highlight modes start at 1, so Translations is 2 and zero has no name.
    /// </summary>
    public enum HighlightMode
    {
        ConfigDifferences = 1,
        Translations,
    }
}
