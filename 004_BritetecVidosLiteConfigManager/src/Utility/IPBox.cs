using System;
using System.Net;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class IPBox : TextBox
    {
        public IPBox()
        {
            KeyPress += this_KeyPress;
            Text = "0.0.0.0";
        }


        public virtual IPAddress IP
        {
            get
            {
                IPAddress adr = new IPAddress(0);
                try
                {
                    adr = IPAddress.Parse(Text);
                }
                catch (Exception)
                {
                    adr = new IPAddress(0);
                }

                return adr;
            }
            set => Text = value.ToString();
        }

        public bool IsValid()
        {
            // Same as IsValid(false, false): neither multicast nor link-local addresses are
            // rejected.
            return NetUtil.IsValidIpAddress(Text, false, false);
        }

        public bool IsValid(bool disallowMulticast, bool disallowLinkLocal)
        {
            return NetUtil.IsValidIpAddress(Text, disallowMulticast, disallowLinkLocal);
        }

        protected void this_KeyPress(object sender, KeyPressEventArgs e)
        {
            var accepted = false;

            // IPBox only accepts dot and numbers
            switch (e.KeyChar)
            {
                case '.':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    accepted = true;
                    break;
            }

            // restrict length
            if (Text.Length >= 15 && string.IsNullOrEmpty(SelectedText))
            {
                // Fifteen is the length of a dotted quad with four three-digit parts; the cap
                // doesn't apply while text is selected, because the keystroke replaces the
                // selection.
                accepted = false;
            }

            // editing and clipboard keys are always accepted
            switch (e.KeyChar)
            {
                // This switch runs after the length check, so copy, paste and backspace still work
                // in a full box; every other control key is suppressed.
                case (char)3: // ctrl + c
                case (char)Keys.Back:
                case (char)22: // ctrl + v
                    accepted = true;
                    break;
            }

            e.Handled = !accepted;
        }
    }
}
