/*
 * Checks that PasswordEdit, with its policy check and confirmation on, names each policy rule a
 * password breaks and tells a mismatch of the two boxes apart.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Xunit;

namespace Britetec.VidosLite.ConfigManager.Pages.Tests
{
    public class PasswordPolicyTests
    {
        [Fact]
        public void PasswordPolicyNamesTheRulesNotMet()
        {
            // the program's GUI thread makes the process's first control (Mono posts every await continuation to its thread)
            Britetec.VidosLite.ConfigManager.Devices.Tests.ProgramHost.Ensure();
            var edit = new PasswordEdit { PolicyCheckEnabled = true, UserName = "service", ConfirmPassword = true };
            edit.TextBoxPassword1.Text = "service1";
            edit.TextBoxPassword2.Text = "service1";

            Assert.False(edit.IsValid(out InvalidStatus status, out PolicyCheck failed));
            Assert.Equal(InvalidStatus.Clear, status);
            // "service1" contains the user name "service" and has no capital letter, so UpperCase
            // and NotUserName fail, while matching boxes leave the status Clear.
            Assert.Equal(PolicyCheck.UpperCase | PolicyCheck.NotUserName, failed);

            edit.TextBoxPassword2.Text = "Other1234";
            // The two boxes differ only by the trailing x.
            edit.TextBoxPassword1.Text = "Other1234x";
            Assert.False(edit.IsValid(out status, out failed));
            Assert.Equal(InvalidStatus.Mismatch, status);
        }
    }
}
