/*
 * NCrypt status codes held as signed ints, so the failure codes are negative; MoreData is the
 * positive 234.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum NCryptErrorCode
{
    Success = 0,
    BadSignature = -2146893818,
    NotFound = -2146893807,
    KeyDoesNotExist = -2146893802,
    BufferTooSmall = -2146893784,
    NoMoreItems = -2146893782,
    MoreData = 234
}
