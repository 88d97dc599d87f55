/*
 * Groups static Verify and Diff operations for translation files.
 */
namespace Britetec.VidosLite.ConfigManager.Utility
{
	public class TranslationFileTools
	{
		public static void Verify()
		{
		}

		public static void Diff()
		{
		}

		public TranslationFileTools()
		{
		}
	}
}
