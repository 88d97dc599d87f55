/*
 * Describes a Divar device. It takes its icon set and ProgID from its type. It builds a browser
 * login path with Base64-encoded credentials, and it maps each type to a hardware/software key
 * string.
 */
using System;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices;

public class DivarDevice : PhotonFlowDevice
{
    public override DeviceClassType DeviceClassType => DeviceClassType.Divar;

    public override string HttpLoginPath
    {
        get
        {
            string result = string.Empty;
            // Only the 400 and 600 types get a path. For example, the username "admin" is sent as
            // "YWRtaW4=". All other types get an empty string.
            if (Type == DeviceType.Divar400 || Type == DeviceType.Divar600)
            {
                // The plain password is only reachable inside the delegate, which writes the path
                // into result.
                SecureStringTools.Use(URL.SecurePassword, delegate (string pass)
                {
                    result = $"/login.html?username={Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(URL.Username))}&password={Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pass))}";
                });
            }

            return result;
        }
    }

    public DivarDevice(DeviceType type, string name, Url url)
        : base(type, name, url)
    {
        base.IconSet = IconIndexSet.Divar;
        base.ProgID = DeviceTools.GetProgID(type);
    }

    /// <summary>
    /// Types not listed in the switch return an empty string, not null.
    /// </summary>
    public override string GetHwSwKey()
    {
        switch (Type)
        {
            case DeviceType.DivarXF:
                return "Divar_XF";
            case DeviceType.Divar400:
                return "Divar_400";
            case DeviceType.Divar600:
                return "Divar_600";
            case DeviceType.Divar700:
                return "Divar_700";
            default:
                return "";
        }
    }
}
