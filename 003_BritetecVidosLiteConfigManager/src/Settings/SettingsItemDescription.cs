/*
 * Describes one stored setting by its database path, its default value, a TypeCode taken from that
 * default's runtime type, and a change callback given either path and value or an extra string
 * too.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Settings
{
	public class SettingsItemDescription
	{
		public string DatabasePath = "";

		public TypeCode TypeCode;

		public object DefaultValue;

		public Action<string, object> OnChange;

		public Action<string, object, string> OnChangeAdv;

		public SettingsItemDescription(string dbPath, object defaultValue, Action<string, object> onChange = null)
		{
			// A null default leaves TypeCode as Empty.
			if (defaultValue != null) {
				TypeCode = System.Type.GetTypeCode(defaultValue.GetType());
			}
			DefaultValue = defaultValue;
			DatabasePath = dbPath;
			OnChange = onChange;
		}

		public SettingsItemDescription(string dbPath, object defaultValue, Action<string, object, string> onChange = null)
		{
			if (defaultValue != null) {
				TypeCode = System.Type.GetTypeCode(defaultValue.GetType());
			}
			DefaultValue = defaultValue;
			DatabasePath = dbPath;
			OnChangeAdv = onChange;
		}
	}
}
