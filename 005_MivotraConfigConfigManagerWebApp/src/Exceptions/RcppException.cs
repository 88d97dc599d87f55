/*
 * Turns a numeric RCPP error code into an exception whose message is a readable form of that code,
 * and keeps the code on ErrorCode. Both constructors end in the enum one, which builds the message
 * through GetExceptionMessage before the base Exception is set up. GetCameraState is a separate
 * static mapping that sorts the same codes into the API's Camera.StateEnum values. Codes outside
 * the enum still work: the message falls back to a hex ID and the camera state to Undefined.
 */
namespace Mivotra.Config.ConfigManager.WebAppsHost.Exceptions
{
    using System;
    using Mivotra.Config.Openface.Generated.Models;

    public class RcppException : Exception
    {
        /// <summary>
        /// This must be static because it runs inside the base constructor call, before the
        /// instance exists.
        /// </summary>
        private static string GetExceptionMessage(RcppErrorCode code)
        {
            switch (code)
            {
                case RcppErrorCode.InvalidVersion:
                    return "Invalid version";
                case RcppErrorCode.NotRegistered:
                    return "Not registered";
                case RcppErrorCode.InvalidClientId:
                    return "Invalid client id";
                case RcppErrorCode.InvalidMethod:
                    return "Invalid method";
                case RcppErrorCode.InvalidCmd:
                    return "Invalid cmd";
                case RcppErrorCode.InvalidAccessType:
                    return "Invalid access type";
                case RcppErrorCode.InvalidDataType:
                    return "Invalid data type";
                case RcppErrorCode.WriteError:
                    return "Write error";
                case RcppErrorCode.PacketSize:
                    return "Packet size";
                case RcppErrorCode.ReadNotSupported:
                    return "Read not supported";
                case RcppErrorCode.InvalidAuthLevel:
                    return "Invalid auth level";
                case RcppErrorCode.InvalidSessionId:
                    return "Invalid session id";
                case RcppErrorCode.TryLater:
                    return "Try later";
                case RcppErrorCode.Timeout:
                    return "Timeout";
                case RcppErrorCode.NoLicence:
                    return "No licence";
                case RcppErrorCode.CommandSpecific:
                    return "Command specific";
                case RcppErrorCode.AddressFormat:
                    return "Address format";
                case RcppErrorCode.ResponseTimeout:
                    return "Response timeout";
                case RcppErrorCode.BadParameter:
                    return "Bad parameter";
                case RcppErrorCode.RegistrationFailed:
                    return "Registration failed";
                case RcppErrorCode.InvalidAddress:
                    return "Invalid address";
                case RcppErrorCode.AddressNotFound:
                    return "Address not found";
                case RcppErrorCode.ExtensionMismatch:
                    return "Extension mismatch";
                case RcppErrorCode.ConnectionReset:
                    return "Connection reset";
                case RcppErrorCode.ConnectionError:
                    return "Connection error";
                case RcppErrorCode.WouldBlock:
                    return "Would block";
                case RcppErrorCode.CertificateValidationFailed:
                    return "Certificate validation failed";
                case RcppErrorCode.ISessionEnd:
                    return "I session end";
                case RcppErrorCode.IApplicationDisconnect:
                    return "I application disconnect";
                case RcppErrorCode.IConnectionRelease:
                    return "I connection release";
                case RcppErrorCode.ISessionTimeout:
                    return "I session timeout";
                case RcppErrorCode.IConnectionSuspend:
                    return "I connection suspend";
                case RcppErrorCode.SocketError:
                    return "Socket error";
                case RcppErrorCode.TPTKMismatch:
                    return "TPTK mismatch";
                case RcppErrorCode.TLSHandshake:
                    return "TLS handshake";
                case RcppErrorCode.TLSTemporaryKey:
                    return "TLS temporary key";
                case RcppErrorCode.TLSNoCommonCipherSpec:
                    return "TLS no common cipher spec";
                case RcppErrorCode.TLSClientCertificateNotFound:
                    return "TLS client certificate not found";
                case RcppErrorCode.TLSInvalidClientCertificate:
                    return "TLS invalid client certificate";
                case RcppErrorCode.RepositoryReadError:
                    return "Repository read error";
                case RcppErrorCode.RepositoryWriteError:
                    return "Repository write error";
                case RcppErrorCode.ValueIsNull:
                    return "Value is null";
                case RcppErrorCode.DeviceLocked:
                    return "Device locked";
                // InvalidCmdAlt gives the same text as InvalidCmd, so the two codes can only be
                // told apart through ErrorCode, not through Message.
                case RcppErrorCode.InvalidCmdAlt:
                    return "Invalid cmd";
                case RcppErrorCode.ConnectionNotEncrypted:
                    return "Connection not encrypted";
                default:
                    // Reached by any int outside the enum, for example 0x300, which gives "Unknown
                    // error. Error ID: 0x0300". X4 pads to at least four hex digits, and a
                    // negative value prints as eight.
                    return $"Unknown error. Error ID: 0x{(int)code:X4}";
            }
        }

        /// <summary>
        /// Some members are written in decimal and others in hex, but all are plain ints. A cast
        /// from an int outside this list still produces a valid RcppErrorCode value.
        /// </summary>
        public enum RcppErrorCode
        {
            InvalidVersion = 0x10,
            NotRegistered = 0x20,
            InvalidClientId = 0x21,
            InvalidMethod = 0x30,
            InvalidCmd = 0x40,
            InvalidAccessType = 0x50,
            InvalidDataType = 0x60,
            WriteError = 0x70,
            PacketSize = 0x80,
            ReadNotSupported = 0x90,
            InvalidAuthLevel = 0xA0,
            InvalidSessionId = 0xB0,
            TryLater = 0xC0,
            Timeout = 0xD0,
            NoLicence = 0xE0,
            CommandSpecific = 0xF0,
            AddressFormat = 241,
            ResponseTimeout = 0x101,
            BadParameter = 0x102,
            RegistrationFailed = 0x103,
            InvalidAddress = 0x104,
            AddressNotFound = 0x105,
            ExtensionMismatch = 0x106,
            ConnectionReset = 0x107,
            ConnectionError = 0x108,
            WouldBlock = 0x109,
            CertificateValidationFailed = 0x110,
            ISessionEnd = 0x121,
            IApplicationDisconnect = 290,
            IConnectionRelease = 0x123,
            ISessionTimeout = 0x124,
            IConnectionSuspend = 0x125,
            SocketError = 0x131,
            TPTKMismatch = 0x132,
            TLSHandshake = 320,
            TLSTemporaryKey = 321,
            TLSNoCommonCipherSpec = 322,
            TLSClientCertificateNotFound = 323,
            TLSInvalidClientCertificate = 324,
            RepositoryReadError = 0x201,
            RepositoryWriteError = 0x202,
            ValueIsNull = 0x210,
            DeviceLocked = 0x211,
            InvalidCmdAlt = 0x240,
            ConnectionNotEncrypted = 0x250
        }

        /// <summary>
        /// Only the constructor sets this, so it always matches the code the message was built
        /// from.
        /// </summary>
        public RcppErrorCode ErrorCode { get; private set; }

        /// <summary>
        /// No inner exception is passed on, so the message and ErrorCode are the only information
        /// carried.
        /// </summary>
        public RcppException(RcppErrorCode errorCode)
            : base(GetExceptionMessage(errorCode))
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The cast does no range check. new RcppException(0x40) becomes InvalidCmd with the
        /// message "Invalid cmd", while an unlisted value keeps its number and gets the fallback
        /// message.
        /// </summary>
        public RcppException(int errorCode)
            : this((RcppErrorCode)errorCode)
        {
        }

        /// <summary>
        /// Conversion from RcppException error code to Openface Api Camera State 
        /// </summary>
        public static Camera.StateEnum GetCameraState(RcppErrorCode errorCode)
        {
            // Every member of RcppErrorCode appears in exactly one group below, so only values
            // outside the enum reach the default.
            switch (errorCode)
            {
                // This is the same state that ToApiState in CameraModelConverter gives for
                // DeviceState.Unauthenticated.
                case RcppErrorCode.InvalidAuthLevel:
                    return Camera.StateEnum.IncorrectAuthLevel;

                // These codes mean the device could not be reached or registered. They share
                // CouldNotConnect, which ToApiState gives for DeviceState.Offline.
                case RcppErrorCode.ResponseTimeout:
                case RcppErrorCode.RegistrationFailed:
                case RcppErrorCode.InvalidAddress:
                case RcppErrorCode.AddressNotFound:
                case RcppErrorCode.ConnectionError:
                case RcppErrorCode.SocketError:
                    return Camera.StateEnum.CouldNotConnect;

                // Session end, reset and suspend codes are grouped with TPTKMismatch under
                // WrongTPTKSpecified, a state that ToApiState never returns.
                case RcppErrorCode.ExtensionMismatch:
                case RcppErrorCode.ConnectionReset:
                case RcppErrorCode.ISessionEnd:
                case RcppErrorCode.IApplicationDisconnect:
                case RcppErrorCode.IConnectionRelease:
                case RcppErrorCode.ISessionTimeout:
                case RcppErrorCode.IConnectionSuspend:
                case RcppErrorCode.TPTKMismatch:
                    return Camera.StateEnum.WrongTPTKSpecified;

                // Certificate, TLS and unencrypted-connection failures give the same
                // WrongTPTKSpecified state as the group above, so callers cannot tell the two
                // groups apart from the state alone.
                case RcppErrorCode.CertificateValidationFailed:
                case RcppErrorCode.TLSHandshake:
                case RcppErrorCode.TLSTemporaryKey:
                case RcppErrorCode.TLSNoCommonCipherSpec:
                case RcppErrorCode.TLSClientCertificateNotFound:
                case RcppErrorCode.TLSInvalidClientCertificate:
                case RcppErrorCode.ConnectionNotEncrypted:
                    return Camera.StateEnum.WrongTPTKSpecified;

                // These codes mean the device refused for now and might accept later, shown as
                // Busy.
                case RcppErrorCode.TryLater:
                case RcppErrorCode.WouldBlock:
                case RcppErrorCode.DeviceLocked:
                    return Camera.StateEnum.Busy;

                // Protocol and request-level failures all become Error. Timeout lands here, while
                // ResponseTimeout above counts as CouldNotConnect.
                case RcppErrorCode.InvalidVersion:
                case RcppErrorCode.NotRegistered:
                case RcppErrorCode.InvalidClientId:
                case RcppErrorCode.InvalidMethod:
                case RcppErrorCode.InvalidCmd:
                case RcppErrorCode.InvalidAccessType:
                case RcppErrorCode.InvalidDataType:
                case RcppErrorCode.WriteError:
                case RcppErrorCode.PacketSize:
                case RcppErrorCode.ReadNotSupported:
                case RcppErrorCode.InvalidSessionId:
                case RcppErrorCode.Timeout:
                case RcppErrorCode.NoLicence:
                case RcppErrorCode.CommandSpecific:
                case RcppErrorCode.AddressFormat:
                case RcppErrorCode.BadParameter:
                case RcppErrorCode.RepositoryReadError:
                case RcppErrorCode.RepositoryWriteError:
                case RcppErrorCode.ValueIsNull:
                case RcppErrorCode.InvalidCmdAlt:
                    return Camera.StateEnum.Error;

                // Only reached for values cast in from an int that no member matches, for example
                // through the int constructor.
                default:
                    return Camera.StateEnum.Undefined;
            }
        }
    }
}
