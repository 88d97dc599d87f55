/*
 * Certificate usage codes as uint; every Trusted member, and VrmImmediate, sets the top bit
 * 0x80000000, while Rec1 and Rec2 use 0x40000000.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateUsageType : uint
{
    HttpsServer = 0,
    EapTlsClient = 1,
    UserAuthenticationTrusted = 0x80000001,
    /// <summary>
    /// The low bits alone don't pair a client with its trusted entry: EapTlsClient is 1, but
    /// EapTlsTrusted is 0x80000000.
    /// </summary>
    EapTlsTrusted = 0x80000000,
    TlsDateClient = 2,
    TlsDateTrusted = 0x80000002,
    AdfsCaTrusted = 0x80000003,
    SyslogClient = 3,
    SyslogTrusted = 0x80000005,
    CbsClient = 7,
    CbsTrusted = 0x80000004,
    Rec1 = 0x40000006,
    Rec1Trusted = 0x80000006,
    Rec2 = 0x40000007,
    Rec2Trusted = 0x80000007,
    Recording1Enc = 9,
    Recording2Enc = 10,
    VrmTrusted = 0x80000021,
    VrmImmediate = 0x80000022
};
