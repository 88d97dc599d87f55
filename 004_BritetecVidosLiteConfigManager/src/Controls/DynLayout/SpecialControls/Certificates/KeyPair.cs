/*
 * Groups one key-store entry: its identifying bytes, plus an encoded certificate and an encoded
 * key, either of which may stay null.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    public class KeyPair
    {
        public byte[] ID;

        public byte[] Certificate;

        public byte[] Key;

        public KeyPair(byte[] id)
        {
            ID = id;
        }
    }
}
