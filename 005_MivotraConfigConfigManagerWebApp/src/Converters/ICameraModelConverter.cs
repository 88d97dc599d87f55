/*
 * Converts the host's group and device abstractions into the generated Openface Group and Camera
 * models.
 */
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Mivotra.Config.Openface.Generated.Models;

namespace Mivotra.Config.ConfigManager.WebAppsHost.Converters
{
    public interface ICameraModelConverter
    {
        Group ToGroup(IGroup group);

        Camera ToCamera(IDeviceModel device);
    }
}
