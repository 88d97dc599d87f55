namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    /// <summary>
    /// The error byte of a BiCom
    /// reply (RcppDevice.LogNetBiComError). The two snapshots name the codes differently; both
    /// names stand for the same value. 0xF0 is the code the program itself logs when the RCP+
    /// write of a BiCom command fails.
    /// </summary>
    public enum BiComError : byte
    {
        IllegalObjectId = 0x01,
        IllegalMemberId = 0x02,
        IllegalOperation = 0x03,
        OutOfRange = 0x04,
        IllegalDataSize = 0x05,
        NotAllowed = 0x06,
        OsdActive = 0x07,
        HardwareErrorGeneral = 0x08,
        HardwareErrorTimeout = 0x09,
        RepositoryReadFailed = 0x0A,
        RepositoryWriteFailed = 0x0B,
        WriteError = 0xF0,

        BCERR_ILLEGAL_OBJID = IllegalObjectId,
        BCERR_ILLEGAL_MEMBID = IllegalMemberId,
        BCERR_ILLEGAL_OPERATION = IllegalOperation,
        BCERR_OUT_OF_RANGE = OutOfRange,
        BCERR_ILLEGAL_DATASIZE = IllegalDataSize,
        BCERR_NOT_ALLOWED = NotAllowed,
        BCERR_OSD_ACTIVE = OsdActive,
        BCERR_HW_ERROR = HardwareErrorGeneral,
        BCERR_TIMEOUT = HardwareErrorTimeout,
        BCERR_REPOSITORY_READ = RepositoryReadFailed,
        BCERR_REPOSITORY_WRITE = RepositoryWriteFailed,
        BCERR_RCPWRITE = WriteError,
    }
}
