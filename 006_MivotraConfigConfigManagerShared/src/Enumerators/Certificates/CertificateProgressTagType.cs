/*
 * Short tag numbers: CommandAndStatus 0, Label 1, NewLabel 2, None 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateProgressTagType : short
{
    CommandAndStatus = 0,
    Label,
    NewLabel,
    None = 255
}
