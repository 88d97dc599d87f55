/*
 * Data type codes from 0 to 20 with gaps, plus None at 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Rcpp;

public enum RcppDataType : int
{
    Flag = 0,
    TOctet = 1,
    TWord = 2,
    TInt = 4,
    TDWord = 8,
    POctet = 12,
    PString = 16,
    PUnicode = 20,
    None = 255
}
