/*
 * Converts device-group abstractions into the generated API's Group and Camera models. ToGroup
 * walks the group tree recursively, turning each device into a Camera through ToCamera. ToCamera
 * fills the camera's fields and maps its state through ToApiState. A null group or device gives
 * null instead of throwing.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Converters
{
    public class CameraModelConverter : ICameraModelConverter
    {
        /// <summary>
        /// Recursion ends at groups whose Groups sequence is empty, so the result mirrors the whole
        /// subtree below the given group.
        /// </summary>
        public Group ToGroup(IGroup group)
        {
            if (group == null)
            {
                return null;
            }

            return new Group()
            {
                Id = group.Id,
                Name = group.Name,
                Cameras = group.Devices.Select(device =>
                {
                    // This overwrites the GroupId that ToCamera copied from device.GroupId, so a
                    // camera always reports the group it was found under.
                    var c = ToCamera(device);
                    c.GroupId = group.Id;
                    return c;
                }).ToList(),
                Groups = group.Groups.Select(ToGroup).ToList()
            };
        }

        public Camera ToCamera(IDeviceModel device)
        {
            if (device == null)
            {
                return null;
            }

            Dictionary<string, CameraVideoLinesValue> videolines = null;
            // With no lines, VideoLines stays null rather than an empty dictionary. Lines numbered
            // 1 and 2 become the keys "1" and "2", and a repeated number makes ToDictionary throw
            // ArgumentException.
            if (device.VideoLines != null && device.VideoLines.Count() > 0)
            {
                videolines = device.VideoLines.ToDictionary(
                    line => { return line.Number.ToString(); },
                    line => { return new CameraVideoLinesValue() { Name = line.Name }; });
            }

            // VideoLine, IsReadOnly and IsSelected are fixed values for every converted camera,
            // not read from the device.
            var camera = new Camera()
            {
                Id = device.Id, GroupId = device.GroupId, Name = device.Name, VideoLine = 1, VideoLines = videolines,
                Ctn = device.CTN, Model = device.ModelName, Mac = device.MacAddress, IsReadOnly = false, IsSelected = true,
                LinkedDevices = device.LinkedDevices?.ToList(),
                State = ToApiState(device.State)
            };

            return camera;
        }

        public Camera.StateEnum ToApiState(DeviceState deviceState)
        {
            // The device states as the abstractions' DeviceState names them; it has no values for
            // WrongTPTKSpecified and BadCert.
            switch (deviceState)
            {
                case DeviceState.Unknown:
                    return Camera.StateEnum.Undefined;

                case DeviceState.Offline:
                    return Camera.StateEnum.CouldNotConnect;

                case DeviceState.Unauthenticated:
                    return Camera.StateEnum.IncorrectAuthLevel;

                case DeviceState.ConnectionError:
                    return Camera.StateEnum.Error;

                case DeviceState.Busy:
                    return Camera.StateEnum.Busy;

                // Any DeviceState not listed above falls through to Undefined, the same result as
                // Unknown.
                default:
                    return Camera.StateEnum.Undefined;
            }
        }
    }
}
