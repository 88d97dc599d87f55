/*
 * Codes for the BiCom server types; every value is even.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum BiComServerType : int
{
    Device = 2,
    Camera = 4,
    PTZ = 6,
    CA = 8,
    IO = 0x10,
    VCA = 0x12,
    Intern = 0x16,
    Factory = 0x18
}
