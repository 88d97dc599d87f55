/*
 * Sends text through Translator under the UserManagementMigrator context. The constructor passes
 * two prompt texts through tr and discards the results, so it shows nothing and changes no data.
 */
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.Util;
using System.Security.Cryptography;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// Imports old user management data into the simple user management.
	/// </summary>
	internal class UserManagementMigrator  {   
        private string tr(string text)
		{
			return Translator.Translate("UserManagementMigrator", text);
		}
		
        public UserManagementMigrator()
        {
            tr("Would you like to import the existing user management data into Video Client?");
            tr("User Management Migration");
        }
    }
}
