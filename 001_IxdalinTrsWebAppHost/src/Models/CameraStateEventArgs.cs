using Mivotra.Config.Openface.Generated.Models;
using System;

namespace Ixdalin.Trs.WebApp.Host.Models
{
    /// <summary>
    /// Event arguments for camera state change events. Contains the updated camera configuration.
    /// </summary>
    public class CameraStateEventArgs(Camera camera) : EventArgs
    {
        public Camera Camera { get; } = camera;
    }
}
