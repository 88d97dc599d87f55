/*
 * Int property ids for certificate contexts, numbered 1, 2, 5, 78, 79 and 99.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Cng;

public enum CertificateProperty : int
{
    KeyProvHandle = 1,
    KeyProvInfo = 2,
    KeyContext = 5,
    NCryptKeyHandle = 78,
    NCryptKeyHandleTransfer = 0x00000063,   // 99
    HCryptProvOrNCryptKeyHandle = 0x0000004F // 79
}
