/*
 * Holds a single key-spec value; NCryptKey is -1, so the underlying int is signed.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateKeySpecType
{
    NCryptKey = -1
}
