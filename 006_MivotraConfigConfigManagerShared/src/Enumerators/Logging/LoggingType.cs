/*
 * Classifies log entries by kind and by area in one flags value. The primary members each own a
 * distinct single bit from 0x1 to 0x10000000, so a kind and one or more areas can be ORed together
 * and tested separately. Kinds occupy the low bits, first the general ones and then communication,
 * and areas take the bits from 0x20000 up. The remaining members are aliases of those values.
 */
using System;

namespace Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;

/// <summary>
/// Values combine with |; for example, Error | Communication is 0x100010, and ToString lists the
/// set names, though with so many aliases on one value, which name is printed is not fixed.
/// </summary>
[Flags]
public enum LoggingType : int
{
    /// <summary>
    /// None is zero, so HasFlag(None) is true for every value; test for no bits with == None.
    /// </summary>
    None                    =   0x0000,

    //General
    Info                    =   0x0001,
    Debug                   =   0x0002,
    Diagnostics             =   0x0004,
    Warning                 =   0x0008,
    Error                   =   0x0010,
    InternalError           =   0x0020,
    Trace                   =   0x0040,
    /// <summary>
    /// Fatal and Undefined take bits 0x4000 and 0x10000, beside Message's 0x8000, though they are
    /// listed with the general kinds.
    /// </summary>
    Fatal                   =   0x4000,
    Undefined               =   0x10000,

    //Communication
    Request                 =   0x0080, 
    Read                    =   0x0100, 
    Received                =   0x0200, 
    ReadError               =   0x0400, 

    Write                   =   0x0800,
    Written                 =   0x1000,
    WriteError              =   0x2000,

    //MAnual com
    Message                 =   0x8000,

    //Areas
    DevConfigEvent          =   0x20000,
    Logging_Main            =   0x40000,
    CORE                    =   0x80000,
    Communication           =   0x100000,
    Network                 =   0x200000,
    PROTOCOL                =   0x400000,
    RCPP                    =   0x800000,
    RcppUpdate              =   0x1000000,
    LICENSE                 =   0x2000000,
    Security                =   0x4000000,
    Serialization           =   0x8000000,
    DynControl              =   0x10000000,

    //Other names the program's files use for the values above
    NONE = None,
    INFO = Info, Information = Info,
    /// <summary>
    /// EnableTrace sits on this line but equals Trace (0x40), not Debug.
    /// </summary>
    DEBUG = Debug, DEBUG_MESSAGE = Debug, DebugLog = Debug, EnableTrace = Trace,
    ERROR = Error, ERROR_MESSAGE = Error, Errors = Error, SystemErrors = Error, ConfigManagerError = Error,
    UndefinedError = Error, BiComValueError = Error, ProductValueError = Error, ConfigurationErrorBiCom = Error,
    RcppErrorClient = Error, RcppErrorServer = Error, RcpBadMessageCommand = Error,
    EXCEPTION = InternalError, Exceptions = InternalError, ExceptionLog = InternalError,
    UndefinedException = InternalError, RcpException = InternalError,
    Warnings = Warning,
    MESSAGE = Message, Messages = Message, AlarmFacilities = Message, RcpReceivePipeMessage = Message, BackgroundArrows = Message,
    REQUEST = Request, Get = Request, BiComRequest = Request, RcppBicomGet = Request,
    READ = Read, RcpReadBinary = Read,
    RECEIVED = Received, ReadResponse = Received, DeviceReadResponse = Received, Reply = Received, Responses = Received,
    RESPONSE_SUCCESSFUL = Received, AckReceived = Received, RcpDataInformation = Received,
    READ_ERROR = ReadError, RESPONSE_ERROR = ReadError,
    WRITE = Write, Set = Write, RcpWriteBinary = Write, RcppBicomSet = Write,
    WRITTEN = Written, WriteResponse = Written, WriteReply = Written, DeviceWriteResponse = Written,
    WRITE_ERROR = WriteError, DeviceWriteResponseError = WriteError,
    /// <summary>
    /// Protocol, RcpPlus and SoftwareUpdateAll alias area bits, unlike the kind aliases above.
    /// </summary>
    Protocol = PROTOCOL, RcpPlus = RCPP, SoftwareUpdateAll = RcppUpdate
}
