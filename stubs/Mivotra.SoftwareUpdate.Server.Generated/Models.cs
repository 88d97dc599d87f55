// Stand-in for the generated models of the software-update server API (not in the tree); members as the web host (001),
// the program's services (005) and the program (003) use them.
using System;
using System.Collections.Generic;

namespace Mivotra.SoftwareUpdate.Server.Generated.Models
{
    /// <summary>Identifies the system an update is for; the "fingerprintType" property names the kind.</summary>
    public class SystemFingerprint
    {
        public virtual string FingerprintType { get; set; }

        /// <summary>The firmware version the system runs (the program fills it in from the device when absent).</summary>
        public string CurrentVersion { get; set; }
    }

    /// <summary>A system identified by its id.</summary>
    public class SystemUuidFingerprint : SystemFingerprint
    {
        public override string FingerprintType { get; set; } = "uuid";

        public Guid SystemId { get; set; }

        public override bool Equals(object obj) => obj is SystemUuidFingerprint other && other.SystemId == SystemId;

        public override int GetHashCode() => SystemId.GetHashCode();
    }

    /// <summary>A camera identified by its properties.</summary>
    public class CameraFingerprint : SystemFingerprint
    {
        public override string FingerprintType { get; set; } = "camera";
    }

    /// <summary>A camera identified by its commercial type name.</summary>
    public class CameraCommercialTypeName : SystemFingerprint
    {
        public override string FingerprintType { get; set; } = "ctn";

        public string Ctn { get; set; }
    }

    public class UpdateRequestTargetsInner
    {
        public SystemFingerprint SystemFingerprint { get; set; }
        public string PackageId { get; set; }
    }

    public class UpdateRequest
    {
        public List<UpdateRequestTargetsInner> Targets { get; set; }
        public DateTime ScheduledFor { get; set; }
    }

    public class DeviceUpdate
    {
        public enum StatusEnum
        {
            Pending, Queued, Downloading, InProgress, Installing, Completed, Failed
        }

        public SystemFingerprint SystemFingerprint { get; set; }
        public string PackageId { get; set; }
        public StatusEnum Status { get; set; }
        public string StatusDetail { get; set; }
        public int Progress { get; set; }
        public DateTime StartedAt { get; set; }
        public DateTime CompletedAt { get; set; }
    }

    public class UpdateResponse
    {
        public enum StatusEnum
        {
            Scheduled, Pending, InProgress, Completed, Failed
        }

        public string UpdateId { get; set; }
        public StatusEnum Status { get; set; }
        public DateTime ScheduledFor { get; set; }
        public int Progress { get; set; }
        public List<DeviceUpdate> Devices { get; set; }
    }

    public class Capabilities
    {
        public bool Scheduling { get; set; }
    }

    public class StartUpdateJob202Response
    {
        public string UpdateId { get; set; }
    }
}
