/*
 * Certificate operation codes: 25, 50 and 100 mark progress steps, 129 to 137 are error codes, and
 * None is 255.
 */
namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Certificates;

public enum CertificateProgressStatus
{
    GeneratingRequest = 25,
    SendingRequest = 50,
    RequestCompletedSuccessfully = 100,
    /// <summary>
    /// Error codes start at 129, so any value above 128 is told apart from progress.
    /// </summary>
    GeneralError = 129,
    FileAlreadyExistsError = 130,
    NoFreeKeyEntryError = 131,
    NoStorageSpaceError = 132,
    ServerError = 133,
    DecryptError = 134,
    EntryNotfoundError = 135,
    NoCertificateFoundForKeyError = 136,
    ErrorParsingTheKeyStructureOrKeyTypeNotSupported = 137,

    None = 255
}
