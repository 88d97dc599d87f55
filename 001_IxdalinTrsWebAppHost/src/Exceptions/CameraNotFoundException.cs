/*
 * Exception for a failed camera lookup; only the Guid constructor builds the message from the id
 * and sets CameraId, and the other constructors leave it null.
 */
using System;

namespace Ixdalin.Trs.WebApp.Host.Exceptions
{
    public class CameraNotFoundException : Exception
    {
        public CameraNotFoundException() { }
        public CameraNotFoundException(string message) : base(message) { }
        public CameraNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        public CameraNotFoundException(Guid cameraId)
            : base($"Camera with id {cameraId} was not found")
        { CameraId = cameraId; }

        public Guid? CameraId { get; }
    }
}
