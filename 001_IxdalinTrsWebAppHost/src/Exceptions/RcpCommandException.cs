/*
 * Exception for a failed RCP command that carries the camera id, opcode, numDesc and an optional
 * status code as nullable properties, so callers can inspect the failure.
 */
using System;

namespace Ixdalin.Trs.WebApp.Host.Exceptions
{
    public class RcpCommandException : Exception
    {
        public RcpCommandException() { }
        public RcpCommandException(string message) : base(message) { }
        public RcpCommandException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Only this constructor fills the four properties, and the other constructors leave them
        /// all null; innerException and statusCode default to null.
        /// </summary>
        public RcpCommandException(string message, Guid cameraId, uint opcode, int? numDesc, Exception innerException = null, int? statusCode = null)
    : base(message, innerException)
        {
            CameraId = cameraId;
            Opcode = opcode;
            NumDesc = numDesc;
            StatusCode = statusCode;
        }

        public Guid? CameraId { get; }
        public uint? Opcode { get; }
        public int? NumDesc { get; }
        public int? StatusCode { get; }
    }
}
