/*
 * Exception for a camera that needs an initial password before a command can run; the camera id
 * and opcode only shape the message.
 */
using System;

namespace Ixdalin.Trs.WebApp.Host.Exceptions
{
    public class InitialPasswordRequiredException : Exception
    {
        public InitialPasswordRequiredException() { }
        public InitialPasswordRequiredException(string message) : base(message) { }
        public InitialPasswordRequiredException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// Nothing keeps the id, opcode or numDesc. The opcode prints as uppercase hex, so 255
        /// reads as 0xFF.
        /// </summary>
        public InitialPasswordRequiredException(Guid cameraId, uint opcode, int? numDesc)
            : base($"Camera {cameraId} requires an initial password before command 0x{opcode:X} can be executed.")
        { }
    }
}
