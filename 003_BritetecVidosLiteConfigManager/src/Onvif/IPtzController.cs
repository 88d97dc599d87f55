namespace Britetec.VidosLite.ConfigManager.Onvif
{
    using DynLayout;
    using Logging;
    using Resources;
    using Net;
    using Resources.Devices;

    using System.Windows.Forms;
    using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;

    /// <summary>
    /// Interface for pan/tilt/zoom controller
    /// </summary>
    public interface IPtzController
    {
        /// <summary>
        /// Gets the preset for the given id
        /// </summary>
        /// <param name="id">The id of the preset</param>
        void GotoPreset(string id);
        /// <summary>
        /// Sets a preset to the given id and name
        /// </summary>
        /// <param name="id">The id to set for the preset</param>
        /// <param name="name">The name to set for the preset</param>
        void SetPreset(string id, string name);
        /// <summary>
        /// Removes a preset with the given id
        /// </summary>
        /// <param name="id">The id of the preset to be removed</param>
        void RemovePreset(string id);
        /// <summary>
        /// Event raised when the parameters have changed
        /// </summary>
        event               OnvifPtzController.ParametersChangedEvent parametersChanged;
    }
}
