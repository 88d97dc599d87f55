/*
 * Shared arrow glyph strings, each with a leading space, meant for appending to interface text.
 */
using System.Management;
using Microsoft.Win32;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	public class UnicodeStrings
	{
		public UnicodeStrings()
		{
		}

		public static string ArrowDown = " ▼";
		public static string ArrowUp =" ▲";

	}
}
