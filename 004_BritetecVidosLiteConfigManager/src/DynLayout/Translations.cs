/*
 * Translates the shared "<multiple>" text under the DynControl context once, when the class
 * initialises.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public static class Translations
    {
        private static string tr(string text)
        {
            return Britetec.Translator.Translate(nameof(DynControl<object>), text);
        }

        internal static readonly string Multiple = tr("<multiple>");
    }
}
