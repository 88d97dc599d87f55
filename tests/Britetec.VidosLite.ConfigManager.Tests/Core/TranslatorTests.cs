/*
 * Checks that a Translator built from a file prefix and a language code loads prefix plus code
 * plus '.ts'. After that the static Translate returns the translation for a known context and
 * source, and the source text itself otherwise.
 */
using System.Globalization;
using System.IO;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Tests
{
    [Collection("Core")]
    public class TranslatorTests
    {
        [Fact]
        public void TranslationFileSwitchesTextAndUnknownTextPassesThrough()
        {
            TestEnvironment.Ensure();
            string prefix = Path.Combine(TestEnvironment.Root, "ConfigManager_");
            File.WriteAllText(prefix + "de.ts",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><TS><context><name>Dialogs</name>" +
                "<message><source>Error</source><translation>Fehler</translation></message></context></TS>");
            try
            {
                new Britetec.Translator(prefix, "de");
                Assert.Equal("Fehler", Britetec.Translator.Translate("Dialogs", "Error"));
                Assert.Equal("Warning", Britetec.Translator.Translate("Dialogs", "Warning"));
                Assert.Equal("Error", Britetec.Translator.Translate("Other", "Error"));
            }
            finally
            {
                // Restores the process-wide default cultures, which tests running later in this
                // process would otherwise inherit.
                CultureInfo.DefaultThreadCurrentCulture = null;
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
