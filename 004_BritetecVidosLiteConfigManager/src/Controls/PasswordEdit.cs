/*
 * The password field of the
 * dialogs and of the layouts' "password" control: a labelled password box, optionally a second
 * box to confirm it, and the password policy check (at least 8 characters with a lower-case and an
 * upper-case letter and a digit, only CharsAllowed when given, none of CharsDenied, not the user
 * name) when PolicyCheckEnabled is set.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TextBox = Britetec.VidosLite.ConfigManager.Design.GalvoBex.TextBox;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>Why a password is not accepted apart from the policy.</summary>
    public enum InvalidStatus
    {
        Clear,
        New,
        Mismatch,
        InvalidChars
    }

    /// <summary>Rules of the password policy.</summary>
    [Flags]
    public enum PolicyCheck
    {
        None = 0,
        Length = 1,
        LowerCase = 2,
        UpperCase = 4,
        Digit = 8,
        NotUserName = 16,
        New = Length | LowerCase | UpperCase | Digit | NotUserName,
        ShowAll = New
    }

    public class PasswordEdit : UserControl
    {
        public const int MinLength = 8;

        public delegate void PasswordChangedEvent(PasswordEdit sender);

        private readonly Label m_label = new Label { AutoSize = true, Dock = DockStyle.Top };

        public event PasswordChangedEvent passwordChanged;

        public PasswordEdit()
        {
            TextBoxPassword1 = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top };
            TextBoxPassword2 = new TextBox { UseSystemPasswordChar = true, Dock = DockStyle.Top, Visible = false };
            Controls.Add(TextBoxPassword2);
            Controls.Add(TextBoxPassword1);
            Controls.Add(m_label);
            TextBoxPassword1.TextChanged += (s, e) => passwordChanged?.Invoke(this);
            TextBoxPassword2.TextChanged += (s, e) => passwordChanged?.Invoke(this);
            Size = new Size(200, 60);
        }

        public TextBox TextBoxPassword1 { get; private set; }
        public TextBox TextBoxPassword2 { get; private set; }

        public string Label
        {
            get { return m_label.Text; }
            set { m_label.Text = value; m_label.Visible = !string.IsNullOrEmpty(value); }
        }

        public bool ConfirmPassword
        {
            get { return TextBoxPassword2.Visible; }
            set { TextBoxPassword2.Visible = value; }
        }

        /// <summary>The targets have different passwords: nothing is shown until one is typed.</summary>
        public bool MultiplePassword { get; set; }

        public string Password
        {
            get { return TextBoxPassword1.Text; }
            set
            {
                TextBoxPassword1.Text = value ?? string.Empty;
                TextBoxPassword2.Text = value ?? string.Empty;
            }
        }

        public string UserName { get; set; }
        public string CharsAllowed { get; set; }
        public string CharsDenied { get; set; }
        public bool PolicyCheckEnabled { get; set; }

        public bool ReadOnly
        {
            get { return TextBoxPassword1.ReadOnly; }
            set { TextBoxPassword1.ReadOnly = TextBoxPassword2.ReadOnly = value; }
        }

        public bool IsValidData
        {
            get { return IsValid(out InvalidStatus status, out PolicyCheck failed); }
        }

        /// <summary>True when the password is confirmed, holds only permitted characters and, with the check on, meets the policy.</summary>
        public bool IsValid(out InvalidStatus status, out PolicyCheck failed)
        {
            string pw = Password;
            failed = PolicyCheck.None;
            if (ConfirmPassword && pw != TextBoxPassword2.Text)
                status = InvalidStatus.Mismatch;
            else if (pw.Any(c => (!string.IsNullOrEmpty(CharsAllowed) && CharsAllowed.IndexOf(c) < 0)
                                 || (!string.IsNullOrEmpty(CharsDenied) && CharsDenied.IndexOf(c) >= 0)))
                status = InvalidStatus.InvalidChars;
            else
                status = InvalidStatus.Clear;

            if (PolicyCheckEnabled)
            {
                if (pw.Length < MinLength) failed |= PolicyCheck.Length;
                if (!pw.Any(char.IsLower)) failed |= PolicyCheck.LowerCase;
                if (!pw.Any(char.IsUpper)) failed |= PolicyCheck.UpperCase;
                if (!pw.Any(char.IsDigit)) failed |= PolicyCheck.Digit;
                if (!string.IsNullOrEmpty(UserName) && pw.IndexOf(UserName, StringComparison.OrdinalIgnoreCase) >= 0)
                    failed |= PolicyCheck.NotUserName;
            }
            return status == InvalidStatus.Clear && failed == PolicyCheck.None;
        }
    }
}
