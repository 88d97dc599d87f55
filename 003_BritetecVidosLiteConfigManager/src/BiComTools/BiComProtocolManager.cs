/*
 * Sends BiCom reads and writes for a resource view to its devices. In video-line mode each camera
 * that is not a virtual line gets the request through its device; otherwise every device of the
 * target does. Both methods fall back to the base class's Targets when no target is passed. Each
 * device call gets its own new ValueOptions built from the caller's options, so changes made for
 * one camera are not seen by the next.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComProtocolManager : ProtocolManager
    {
        public override string Protocol => "bicom:";

        public BiComProtocolManager(IResourceView resourceView)
            : base(resourceView)
        {
        }

        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                if (ioTarget == null)
                {
                    ioTarget = Targets;
                }

                foreach (Camera camera in ioTarget.Cameras)
                {
                    if (!camera.VirtualLine)
                    {
                        // Multi-sensor devices and product ID 112 get the camera's ID, cast to
                        // ushort, in ConfBicomCommandNumDescr; every other device gets the options
                        // without it.
                        if (camera.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera || camera.Device.TypeInfo.ProductID == 112)
                        {
                            camera.Device.ReadBiComValue(id, new ValueOptions(vo)
                            {
                                ConfBicomCommandNumDescr = (ushort)camera.ID
                            });
                        }
                        else
                        {
                            camera.Device.ReadBiComValue(id, new ValueOptions(vo));
                        }
                    }
                }

                return;
            }

            // Outside video-line mode a null target means one read call for each device in
            // Targets.
            foreach (IDevice device in ((ioTarget != null) ? ioTarget.Devices : Targets.Devices))
            {
                device.ReadBiComValue(id, new ValueOptions(vo));
            }
        }

        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (IsVideoLineMode(vo, ioTarget, dynControl))
            {
                if (ioTarget == null)
                {
                    ioTarget = Targets;
                }

                foreach (Camera camera in ioTarget.Cameras)
                {
                    if (!camera.VirtualLine)
                    {
                        // Uses the same per-camera choice as LoadValue, so a camera on a
                        // multi-sensor device is written with its own ID in
                        // ConfBicomCommandNumDescr.
                        if (camera.Device.TypeInfo.DeviceClass == DeviceClassEn.MultiSensorCamera || camera.Device.TypeInfo.ProductID == 112)
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo)
                            {
                                ConfBicomCommandNumDescr = (ushort)camera.ID
                            });
                        }
                        else
                        {
                            camera.Device.WriteBiComValue(id, val, new ValueOptions(vo));
                        }
                    }
                }

                return;
            }

            // Outside video-line mode a null target means one write call for each device in
            // Targets.
            foreach (IDevice device in ((ioTarget != null) ? ioTarget.Devices : Targets.Devices))
            {
                device.WriteBiComValue(id, val, new ValueOptions(vo));
            }
        }
    }
}
