/*
 * The certificate values of the
 * selected devices, one collection per device, as the certificate upload
 * (DeviceTools.ShowUploadCertificatesDialog) reads them: a device whose collection holds
 * certificate options gets its uploaded certificate marked for HTTPS use (certUsageHttps).
 */
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Certificates
{
    public class Certificates
    {
        public class ValueCollection : ValueCollectionBase
        {
            /// <summary>the usage options chosen for the certificate (null: none)</summary>
            public object CertificateOptions { get; set; }
        }

        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
        }
    }
}
