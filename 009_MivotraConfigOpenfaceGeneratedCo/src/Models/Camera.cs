// Written for the build: the Openface camera models that the generated controllers and the web host (001, 005) use.
using System;
using System.Collections.Generic;

namespace Mivotra.Config.Openface.Generated.Models
{
    /// <summary>A camera as the API returns it.</summary>
    public class Camera
    {
        /// <summary>State of the camera.</summary>
        public enum StateEnum
        {
            Undefined, CouldNotConnect, IncorrectAuthLevel, WrongTPTKSpecified, BadCert, Error, Busy, Rebooting,
            Connected, Invalid, Ready, Ok, Unknown, Inactive, LowIllumination, WrongViewingDirection, Legacy, NotSupported
        }

        public Guid Id { get; set; }
        public Guid GroupId { get; set; }
        public string Name { get; set; }
        public int VideoLine { get; set; }
        public Dictionary<string, CameraVideoLinesValue> VideoLines { get; set; }
        public string Ctn { get; set; }
        public string Model { get; set; }
        public string Mac { get; set; }
        public bool IsReadOnly { get; set; }
        public bool IsSelected { get; set; }
        public List<Guid> LinkedDevices { get; set; }
        public StateEnum State { get; set; }
    }

    /// <summary>One video line of a camera.</summary>
    public class CameraVideoLinesValue
    {
        public string Name { get; set; }
    }

    /// <summary>A group of cameras and sub-groups.</summary>
    public class Group
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<Camera> Cameras { get; set; }
        public List<Group> Groups { get; set; }
    }
}
