/*
 * Owns a native certificate context pointer from Crypt32 and frees it with
 * CertFreeCertificateContext when the handle is released. Because the constructor is private,
 * instances come from interop calls that return this type, such as
 * CertDuplicateCertificateContext. Property reads follow a size-then-fill pattern:
 * HasCertificateProperty probes, the byte[] overload of GetCertificateProperty fetches, and the
 * generic overload reinterprets those bytes as a struct. HasCngKey relies on that struct read to
 * inspect the key provider info.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Cng;
using Mivotra.Config.ConfigManager.Shared.NativeInterop;
using Microsoft.Win32.SafeHandles;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Mivotra.Config.ConfigManager.Shared.Models
{
    sealed public class SafeCertContextHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Win32 ERROR_MORE_DATA: a probe with a null buffer fails with this code when the property
        /// exists, and cbData then holds the size it needs.
        /// </summary>
        private const int ErrorMoreData = 234;

        #region Constructors

        private SafeCertContextHandle() : base(true)
        {
        }

        #endregion Constructors

        #region Methods

        protected override bool ReleaseHandle()
        {
            return Crypt32.CertFreeCertificateContext(handle);
        }

        [SecurityCritical]
        [SecuritySafeCritical]
        public bool HasCngKey(X509Certificate2 certificate)
        {
            GC.KeepAlive(certificate);
            // A separate duplicate of the given certificate's context is inspected and then
            // disposed; the instance this method is called on is not used.
            using (SafeCertContextHandle certContext = Crypt32.CertDuplicateCertificateContext(certificate.Handle))
            {
                if (!certContext.HasCertificateProperty(CertificateProperty.KeyProvInfo))
                {
                    return false;
                }
                else
                {
                    // A dwProvType of 0 in the key provider info marks a CNG key storage provider,
                    // whereas legacy CryptoAPI keys carry a nonzero provider type.
                    return certContext.GetCertificateProperty<CryptKeyProvInfo>(CertificateProperty.KeyProvInfo).dwProvType == 0;
                }
            }
        }

        [SecurityCritical]
        public bool HasCertificateProperty(CertificateProperty property)
        {
            byte[] data = null;
            int cbData = 0;
            return Crypt32.CertGetCertificateContextProperty(this, property, data, ref cbData) ||
                   Marshal.GetLastWin32Error() == ErrorMoreData;
        }

        [SecurityCritical]
        public byte[] GetCertificateProperty(CertificateProperty property)
        {
            byte[] data = null;
            int cbData = 0;
            if (!Crypt32.CertGetCertificateContextProperty(this, property, data, ref cbData) &&
                Marshal.GetLastWin32Error() != ErrorMoreData)
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            data = new byte[cbData];
            if (!Crypt32.CertGetCertificateContextProperty(this, property, data, ref cbData))
            {
                throw new CryptographicException(Marshal.GetLastWin32Error());
            }
            return data;
        }

        public unsafe T GetCertificateProperty<T>(CertificateProperty property) where T : struct
        {
            byte[] data = GetCertificateProperty(property);
            // When the property holds fewer bytes than T needs, default(T) is returned rather than
            // reading past the array.
            if ((data.Length >= Marshal.SizeOf(typeof(T))))
            {
                fixed (byte* dataPtr = &data[0])
                {
                    return (T)Marshal.PtrToStructure(new IntPtr(dataPtr), typeof(T));
                }
            }
            else
            {
                return default(T);
            }
        }

        [SecurityCritical]
        public SafeNCryptKeyHandle AcquireCngPrivateKey()
        {
            bool freeKey = true;
            SafeNCryptKeyHandle handle = null;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                int keySpec;
                if (!Crypt32.CryptAcquireCertificatePrivateKey(this, CertificateKeyOptions.OnlyNCryptKeyFlag, IntPtr.Zero, out handle, out keySpec, out freeKey))
                {
                    throw new CryptographicException(Marshal.GetLastWin32Error());
                }
                return handle;
            }
            finally
            {
                // When freeKey is false, the key belongs to the certificate context, so an extra
                // reference is taken and never released; disposing the returned handle then leaves
                // the native key alone.
                if (handle != null && !freeKey)
                {
                    bool ignored = false;
                    handle.DangerousAddRef(ref ignored);
                }
            }
        }

        #endregion Methods
    }
}
