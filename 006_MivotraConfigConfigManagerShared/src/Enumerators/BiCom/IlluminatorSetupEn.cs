/*
 * Illuminator setup values, numbered implicitly 0 to 9 in declaration order, so reordering members
 * changes their numbers.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
public enum IlluminatorSetupEn
{
    Unknown,
    IRNotAvailable,
    IRAvailable,
    VisibleWhiteLightAvailable,
    IRandVisibleWhiteLightAvailable,
    ILx300lluminator,
    Internal,
    External,
    InternalIfPresentElseExternalFollowingCam,
    VisibleIfPresentElseNothing
}
