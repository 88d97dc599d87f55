/*
 * The kinds of element of the
 * system configuration XML (/system/devices/device/camera, /system/deviceGroups/group, ...). The
 * XML node name of each kind is in SCUtils.NodeNamesByTypes.
 */
namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public enum SCNodeType
  {
    system,
    devices,
    device,
    camera,
    tags,
    deviceGroups,
    deviceGroup,
    storage,
    iscsi,
    target,
    pools,
    pool,
    site,
    users,
    user,
    config
  }
}
