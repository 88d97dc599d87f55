using System;
using System.Windows.Forms;
using System.Net;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class IPBox : TextBox
    {
        public virtual IPAddress IP
        {
            get
            {
                IPAddress addr = new IPAddress(0);
                try
                {
                    addr = IPAddress.Parse(Text);
                }
                catch (Exception)
                {
                    addr = new IPAddress(0);
                }
                return addr;

            }
            set
            {
                Text = value.ToString();
            }
        }
        public IPBox()
        {
            KeyPress += new KeyPressEventHandler(this_KeyPress);
            Text = "0.0.0.0";
            
        }

        /// <summary>
        /// Checks if ip address in textbox is a valid address
        /// </summary>
        /// <returns>true: if valid address, false if not</returns>
        public bool IsValid()
        {
            return NetUtil.IsValidIpAddress(Text, false, false);
        }

        /// <summary>
        /// Checks if ip address in textbox is a valid address
        /// </summary>
        /// <returns>true: if valid address, false if not</returns>
        public bool IsValid(bool disallowMulticast, bool disallowLinkLocal)
        {
            return NetUtil.IsValidIpAddress(Text, disallowMulticast, disallowLinkLocal);
        }

        protected void this_KeyPress(object sender, KeyPressEventArgs e)
        {
            bool valid = false;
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
                    valid = true;
                    break;
                default:
                    valid = false;
                    break;
            }

            // At 15 characters with nothing selected, even a digit is rejected. With a selection,
            // the typed key replaces it, so the length does not grow.
            if (Text.Length >= 15 && string.IsNullOrEmpty(SelectedText))
            {
                valid = false;
            }
            // This runs after the length check, so copy, backspace and paste keep working when the
            // box is full.
            switch (e.KeyChar)
            {
                case (char)3:      // CNTRL-C
                case (char)8:      // Backspace
                case (char)22:     // CNTRL-V
                    valid = true;
                    break;
            }

            e.Handled = !valid;
        }
    }
}
