/*
 * The camera controllers the
 * live video and the camera control dialog drive. CameraController is the program's base of a
 * controller (PhotonFlowLib.ICameraController); OnvifPtzController moves an ONVIF PTZ node through
 * its OnvifDevice: PTZ as ContinuousMove (speeds -100..100 give velocities -1..1; all zero is
 * Stop), presets by GotoPreset/SetPreset/RemovePreset, and after a preset change the list is read
 * again (GetPresets) and parametersChanged names "Presets". Focus and iris are not offered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using PhotonFlowLib;

namespace Britetec.VidosLite.ConfigManager.Onvif
{
    /// <summary>
    /// Base of the program's camera controllers: each controller fills in these members for the
    /// live video and the camera control dialog. A subclass answers IsControllable and Parameters
    /// and carries out the PTZ, focus, iris and preset calls.
    /// </summary>
    public abstract class CameraController : ICameraController
    {
        /// <summary>
        /// Name/value entry of Parameters. The value is stored as invariant-culture text, so true
        /// becomes "True" and 20 becomes "20", whatever the user's locale.
        /// </summary>
        protected class NameValuePair : INameValuePair
        {
            public NameValuePair(string name, object value)
            {
                Name = name;
                Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            public string Name { get; }
            public string Value { get; }
        }

        public abstract bool IsControllable { get; }
        public abstract IEnumerable<INameValuePair> Parameters { get; }
        public abstract void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode);
        public abstract void Focus(int speed);
        public abstract void Iris(int speed);
        public abstract void GotoPreset(int preset);
        public abstract void SetPreset(int preset);
    }

    /// <summary>
    /// Every call builds the body of one PTZ operation and sends it through m_device, without
    /// waiting for an answer.
    /// </summary>
    public class OnvifPtzController : CameraController, IPtzController
    {
        public delegate void ParametersChangedEvent(List<string> names);

        public event ParametersChangedEvent parametersChanged;

        private readonly OnvifDevice m_device;
        private readonly OnvifPtzNode m_node;

        public OnvifPtzController(OnvifDevice device, OnvifPtzNode node)
        {
            m_device = device;
            m_node = node;
        }

        /// <summary>The media profile the commands name; empty = the first profile of this PTZ node.</summary>
        public string MediaProfileToken { get; set; }

        /// <summary>
        /// Worked out again on each access. If MediaProfileToken is set, it is used. If not, the
        /// token of the first media profile whose PTZNodeToken matches this node is used. The
        /// result is empty when MediaProfiles is null or no profile matches.
        /// </summary>
        private string ProfileToken => !string.IsNullOrEmpty(MediaProfileToken)
            ? MediaProfileToken
            : m_device.MediaProfiles?.FirstOrDefault(p => p.PTZNodeToken == m_node?.Token)?.Token ?? string.Empty;

        /// <summary>
        /// For PTZ the service table gives "tptz". Every element written below carries this prefix.
        /// </summary>
        private string Prefix => OnvifServiceCollection.GetPrefix(ServiceEn.PTZ);

        /// <summary>
        /// Only checks that a device and a node were given.
        /// </summary>
        public override bool IsControllable => m_device != null && m_node != null;

        /// <summary>
        /// Read again from the device on each access. A null list becomes an empty one, so callers
        /// can count and index it directly.
        /// </summary>
        private List<OnvifPtzPreset> Presets => m_device.GetPtzPresets(ProfileToken) ?? new List<OnvifPtzPreset>();

        public override IEnumerable<INameValuePair> Parameters
        {
            get
            {
                // Each preset is written as "Name=Token" and joined with '|'. A preset without a
                // name shows its token. For example, (Home, t1) and (no name, t2) give
                // "Home=t1|t2=t2".
                var presets = string.Join("|", Presets.Select(p => (p.Name ?? p.Token) + "=" + p.Token));
                return new List<INameValuePair>
                {
                    new NameValuePair("PTZNormalizedAvailable", true),
                    new NameValuePair("PTZAbsoluteAvailable", false),
                    new NameValuePair("FocusAvailable", false),
                    new NameValuePair("IrisAvailable", false),
                    new NameValuePair("MaximumNumberOfPresets", m_node?.MaximumNumberOfPresets ?? 0),
                    new NameValuePair("AddRemovePresetsSupported", true),
                    new NameValuePair("Presets", presets),
                };
            }
        }

        /// <summary>
        /// The mode argument does not change the request.
        /// </summary>
        public override void PTZ(int pan, int tilt, int zoom, PTZModeEnum mode)
        {
            // All three speeds at zero stop both pan/tilt and zoom, rather than sending a
            // zero-velocity move.
            if (pan == 0 && tilt == 0 && zoom == 0)
            {
                Send("Stop", Element("ProfileToken", ProfileToken) + Element("PanTilt", "true") + Element("Zoom", "true"));
                return;
            }
            // For example, pan 50, tilt -100, zoom 0 gives x="0.5" y="-1" and zoom x="0".
            string velocity = "<tt:PanTilt x=\"" + Speed(pan) + "\" y=\"" + Speed(tilt) + "\"/><tt:Zoom x=\"" + Speed(zoom) + "\"/>";
            Send("ContinuousMove", Element("ProfileToken", ProfileToken) + "<" + Prefix + ":Velocity>" + velocity + "</" + Prefix + ":Velocity>");
        }

        public override void Focus(int speed) { }

        public override void Iris(int speed) { }

        public override void GotoPreset(int preset)
        {
            // The list is read once, so the range check and the lookup use the same list. The
            // index is 1-based. For example, 2 with presets [A,B,C] goes to B's token. Any number
            // outside 1..Count sends nothing.
            var presets = Presets;
            if (preset >= 1 && preset <= presets.Count)
                GotoPreset(presets[preset - 1].Token);
        }

        public override void SetPreset(int preset)
        {
            var presets = Presets;
            // Inside the range, the existing preset's token is given and it is renamed to the
            // number (5 becomes "5"). Outside the range, the token is null, so SetPreset leaves
            // out PresetToken.
            SetPreset(preset >= 1 && preset <= presets.Count ? presets[preset - 1].Token : null, preset.ToString(CultureInfo.InvariantCulture));
        }

        public void GotoPreset(string id)
        {
            Send("GotoPreset", Element("ProfileToken", ProfileToken) + Element("PresetToken", id));
        }

        public void SetPreset(string id, string name)
        {
            string body = Element("ProfileToken", ProfileToken);
            // Empty or null name and token are left out of the body, not sent as empty elements.
            if (!string.IsNullOrEmpty(name)) body += Element("PresetName", name);
            if (!string.IsNullOrEmpty(id)) body += Element("PresetToken", id);
            Send("SetPreset", body);
            // Sent right after the change. The reload's callback then tells listeners that
            // "Presets" changed.
            ReloadPresets();
        }

        public void RemovePreset(string id)
        {
            Send("RemovePreset", Element("ProfileToken", ProfileToken) + Element("PresetToken", id));
            ReloadPresets();
        }

        private void ReloadPresets()
        {
            // The token is taken once, so the parameter list and the attachment name the same
            // profile.
            string token = ProfileToken;
            // The answer goes to m_device.SetPTZGetPresets. The callback raises parametersChanged
            // with the single name "Presets".
            var vo = new VOOnvif(DeviceManager.SynchronizingObject, m_device.SetPTZGetPresets,
                (Action<string>)(id => parametersChanged?.Invoke(new List<string> { "Presets" })))
            {
                Params = new List<StringPairObject> { new StringPairObject("ProfileToken", token) }
            };
            m_device.RequestAsync(new[] { new DeviceValueRequest("onvif:/PTZ/GetPresets",
                new OnvifDevice.OnvifOperationAttachment("ProfileToken", token), new ValueOptions((Device.ValueResponseEvent)null, vo)) });
        }

        private string Element(string name, string value)
        {
            // The value is HTML-encoded, so '<' or '&' in a name cannot break the body. Null gives
            // an empty element.
            return "<" + Prefix + ":" + name + ">" + WebUtility.HtmlEncode(value ?? string.Empty) + "</" + Prefix + ":" + name + ">";
        }

        private static string Speed(int value)
        {
            // The speed is scaled by 1/100 and clamped to -1..1, with at most three decimals in
            // invariant culture. For example, 250 gives "1" and -33 gives "-0.33".
            return Math.Max(-1.0, Math.Min(1.0, value / 100.0)).ToString("0.###", CultureInfo.InvariantCulture);
        }

        private void Send(string operation, string body)
        {
            // The request id is "onvif:/PTZ/" plus the operation, with the body as its value and
            // no value options.
            m_device.RequestAsync(new[] { new DeviceValueRequest("onvif:/PTZ/" + operation, body, null) });
        }
    }
}
