/*
 * Makes passwords that satisfy the
 * password policy of the devices: the given length (at least 8), at least one lower-case letter,
 * one upper-case letter and one digit, and with specialChars at least one special character, from
 * a cryptographic random source. As a control (the layouts' "passwordpolicy") it lists the rules of
 * the policy under a password field (Init) and marks each one met or not as the password changes.
 */
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class PolicyInfo : UserControl
    {
        private static readonly PolicyCheck[] s_rules = { PolicyCheck.Length, PolicyCheck.LowerCase, PolicyCheck.UpperCase, PolicyCheck.Digit, PolicyCheck.NotUserName };
        private readonly Label m_text = new Label { AutoSize = true, Dock = DockStyle.Fill };
        private readonly int m_minLength;
        private PasswordEdit m_edit;

        public PolicyInfo(int minLength)
        {
            m_minLength = minLength;
            Controls.Add(m_text);
            Size = new Size(250, 90);
        }

        private static string tr(string text)
        {
            return Translator.Translate("PolicyInfo", text);
        }

        /// <summary>Shows the rules for the password field of edit, failed ones marked, and follows its changes.</summary>
        public void Init(DynPasswordEdit edit, InvalidStatus status, PolicyCheck failed)
        {
            if (m_edit != null)
                m_edit.passwordChanged -= OnPasswordChanged;
            m_edit = edit?.DControl;
            if (m_edit != null)
                m_edit.passwordChanged += OnPasswordChanged;
            Show(failed);
        }

        private void OnPasswordChanged(PasswordEdit sender)
        {
            sender.IsValid(out InvalidStatus status, out PolicyCheck failed);
            Show(failed);
        }

        private void Show(PolicyCheck failed)
        {
            string[] texts = { string.Format(tr("At least {0} characters"), m_minLength), tr("A lower-case letter"), tr("An upper-case letter"), tr("A digit"), tr("Not the user name") };
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < s_rules.Length; i++)
                sb.AppendLine(((failed & s_rules[i]) != 0 ? "\u2717 " : "\u2713 ") + texts[i]);
            m_text.Text = sb.ToString();
        }

        private const string Lower = "abcdefghijkmnopqrstuvwxyz";
        private const string Upper = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string Digits = "23456789";
        private const string Special = "!#$%&()*+,-.:;<=>?@[]_{}";

        public static string GeneratePassword(int length, bool specialChars)
        {
            length = Math.Max(length, 8);
            string[] sets = specialChars ? new[] { Lower, Upper, Digits, Special } : new[] { Lower, Upper, Digits };
            string all = string.Concat(sets);
            char[] pw = new char[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                for (int i = 0; i < length; i++)
                {
                    string set = i < sets.Length ? sets[i] : all;
                    pw[i] = set[Next(rng, set.Length)];
                }
                for (int i = length - 1; i > 0; i--)
                {
                    int j = Next(rng, i + 1);
                    char t = pw[i]; pw[i] = pw[j]; pw[j] = t;
                }
            }
            return new string(pw);
        }

        private static int Next(RandomNumberGenerator rng, int max)
        {
            byte[] b = new byte[4];
            uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
            uint v;
            do
            {
                rng.GetBytes(b);
                v = BitConverter.ToUInt32(b, 0);
            } while (v >= limit);
            return (int)(v % (uint)max);
        }
    }
}
