/*
 * Connects editor controls to the video content analysis (VCA) settings of each camera profile,
 * for paths that begin with "vca:". The first read for a camera sends one protocol request and
 * places every later read on the camera's VcaLoadQueue; onRcpValue then caches the reply and
 * answers the whole queue through respond, loading again a read queued for another profile.
 * Edits are collected for 100 ms by SaveValue, applied to
 * the cached tag bytes, and queued in saveQueue under a (camera, profile) key. SaveInternal then
 * rebuilds each profile's full tagged configuration and writes it back, switching the camera's
 * locked profile around the write when needed. The Conversions and Lin2Log regions map between GUI
 * units and raw tag values.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Controls;
using System.Threading.Tasks;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.VcaTools;
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using System.Threading;
using RcppNet = MivoTra.VideoSystems.RcppNet;

namespace Britetec.VidosLite.ConfigManager.VcaTools
{
    /// <summary>
    /// Dispatches on the character after "vca:": 'C' addresses one tag (with an optional byte, type
    /// and bit specifier), 'B' a whole sensitivity array, and 'S' a derived setting computed from
    /// one or more tags.
    /// </summary>
    public class VcaProtocolManager : ProtocolManager
    {
        // Class to encapsulate as a dictionary key
        private class CameraProfile : IEquatable<CameraProfile>
        {
            public CameraProfile(Camera camera, uint profile)
            {
                this.camera = camera;
                this.profile = profile;
            }
            public Camera camera
            { get; set; }

            public uint profile
            { get; set; }

            /// <summary>
            /// The camera's hash is shifted left four bits and ORed with the profile number, so
            /// profile 2 sets the low bits to 0b0010; profiles above 15 spill into the camera bits,
            /// which only affects how keys spread, because Equals still decides a match.
            /// </summary>
            public override int GetHashCode()
            {
                return camera.GetHashCode() << 4 | (int)profile;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as CameraProfile);
            }

            public bool Equals(CameraProfile obj)
            {
                // A key matches only when the camera (compared with ==) and the profile number
                // both agree, so one camera edited under two profiles gets two separate save
                // queues and two separate writes.
                return obj != null && (obj.camera == camera) && obj.profile == profile;
            }
        }
        /// <summary>
        /// Paths handled here start with this four-character prefix, which is why the path letter
        /// is always read at index 4 and the tag hex at indexes 5 to 8.
        /// </summary>
        public override string Protocol => "vca:";

        #region Vca load functions

        private delegate void OnRcpCallback(Camera camera, uint profile, RcppNet.Abstractions.IRcpHeader hdr, byte[] data);
        private delegate void OnRcpWCallback(CameraProfile cp, RcppNet.Abstractions.IRcpHeader hdr, byte[] data);
        // Dictionary of OpCode 'char' to RuCP OpCode
        private static Dictionary<char, uint> opcodes = new Dictionary<char, uint>() {
            { 'C', 0x08020C30 },
            { 'R', 0x0A420C30 }
        };

        // Helper function to check if the requested profile has yet been loaded ready for display updates
        private static uint GetRequestedProfile(Camera camera, string id)
        {
            // Profile number specified as part of the vca:* path (eg 'vca:CAa-p1')
            // takes priority over current camera profile
            if (id.Length > 15 && id[14] == 'p')
                return Convert.ToUInt32(id.Substring(15));

            // Otherwise, default to current camera profile
            if (camera.Lock.CurrentProfile != -1)
                return (uint)camera.Lock.CurrentProfile;

            // If currently locking a new one, then that will become the current profile
            if (camera.Lock.Pending && camera.Lock.TargetProfile != -1)
                return (uint)camera.Lock.TargetProfile;

            // Otherwise, default to active configuration profile
            return 0;
        }

        public VcaProtocolManager(IResourceView resourceView) : base(resourceView)
        {
        }

        // Start an asynchronous load operation if not already underway
        // Caller isn't interested in response value, but sets up a command in case
        // of error to display error against relevant control
        public override void LoadValue(IDynControl dynControl, IIoTarget ioTarget)
        {
            // The control's own ID serves as the path, and the value options come from
            // GetValueOptions(null); any error is reported through those options against the
            // control.
            LoadValue(dynControl.Info.ID, dynControl.GetValueOptions(null), ioTarget, dynControl);
        }

        // Caller is interested in the result, so specifies a value option set with
        // value callback 
        public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {

            // With no explicit target, every camera in the manager's current Targets is loaded,
            // and each of them is answered separately.
            if (ioTarget == null)
                // Default ioTarget to all target cameras
                ioTarget = Targets;

            // Vca load operation takes whole of vcaX portion of path (eg vca:CAa or vca:B0001)
            vo.CommandID = id;

            // Process each target camera asynchronously
            foreach (Camera camera in ioTarget.Cameras)
            {
                // A path of at least 16 characters with 'p' at index 14 names its profile
                // explicitly; for example "vca:C0008c0a/3p2" resolves to profile 2. Otherwise the
                // locked profile is used, then a pending lock's target, then 0.
                uint profile = GetRequestedProfile(camera, id);

                // bRequestLoad is set only for the caller that finds no load in progress, so each
                // camera gets at most one outstanding request no matter how many controls ask at
                // once.
                bool bRequestLoad = false;
                bool bLoaded = false;

                // The first VCA read key will trigger the camera VCA load operation
                // The reads will then be queued until the operation is complete
                lock (camera.VcaSyncRoot)
                {
                    // Check for empty load queue - with empty being the same as null (1st time) or cleared
                    if (camera.Vca.TryGetValue(profile, out VCAConfigProfile vp) && vp.VcaTags != null)
                    {
                        // A profile counts as loaded once its entry has VcaTags, so later reads
                        // are answered straight from the cache without another protocol request.
                        bLoaded = true;
                    }
                    else if (camera.VcaLoadQueue == null || camera.VcaLoadQueue.IsEmpty)
                    {
                        // Firstly create the entry for new profile if not present
                        if (!camera.Vca.ContainsKey(profile))
                            camera.Vca.Add(profile, new VCAConfigProfile());
                        // Then, mark queue as in a state of loading
                        camera.VcaLoadQueue = new ConcurrentQueue<ValueOptions>();
                        // The queue belongs to the camera rather than to a profile. Any read that
                        // arrives while it is non-empty is only queued, and it relies on the
                        // request already in flight, which loads it again if it names another
                        // profile.
                        bRequestLoad = true;
                    }

                    if (!bLoaded)
                    {
                        // Each camera gets its own copy of the options, carrying the path and that
                        // camera's device, so that answers from different cameras do not overwrite
                        // each other's context.
                        ValueOptions lvo = new ValueOptions(vo);
                        lvo.CommandID = id;
                        lvo.Device = camera.Device;
                        camera.VcaLoadQueue.Enqueue(lvo);
                    }
                }

                // Nothing to do if we really are loaded (since details are not cleared on sensitivity load)
                if (bLoaded)
                {
                    // The answer is sent after the lock is released, so the response callback
                    // never runs while VcaSyncRoot is held.
                    respond(camera, profile, vo);
                }
                // Otherwise, if we are (still) requesting the current camera config
                else if (bRequestLoad)
                {
                    // Protocol load operations
                    if (profile > 0)
                    {
                        // A numbered profile is requested as a tagged-config wrapper holding item
                        // 0x802 with four zero bytes, sent as RW. Profile 0 is requested directly
                        // with CG. Both pass the camera as the callback context so that onRcpValue
                        // can find its queue.
                        ViprocTaggedConfig op = new ViprocTaggedConfig(profile);
                        // Request the entire configuration
                        op.AddItem(0x802, new byte[4]);
                        RcppNet.Wrapper.RcpOutputStream output = new RcppNet.Wrapper.RcpOutputStream();
                        // The wrapper's serialised bytes are written for exactly op.Length()
                        // bytes, and this stream is the whole request payload.
                        output.write(op.GetByteArray(), 0, (int)op.Length());
                        // XML tagged profile is signalled as RW (even though read-only)
                        camera.Device.RcppDeviceClass.Client.sendRequest(0, RcppNet.Abstractions.OpCode.RW, 0, (ushort)camera.ID, output, onRcpValue, camera);
                    }
                    else
                    {
                        // Tag based protocol
                        camera.Device.RcppDeviceClass.Client.sendRequest(0, RcppNet.Abstractions.OpCode.CG, 0, (ushort)camera.ID, onRcpValue, camera);
                    }
                }
            }
        }

        // Function called in thread context of a Rcp callback
        private void onRcpValue(object obj,
                                 RcppNet.Abstractions.IRcpHeader hdr,
                                 RcppNet.Wrapper.RcpInputStream payload)
        {
            // A reply with no payload is ignored unless it carries an error status; such a reply
            // still ends the load, and every queued read is answered with that error.
            if (payload.available() > 0 || hdr.status != 0)
            {
                // cfgid stays 0 for a direct CG reply, so such data is always cached under profile
                // 0; only an unwrapped RW reply supplies its own profile number.
                uint cfgid = 0;
                byte[] data = new byte[payload.available()];
                payload.read(data, 0, data.Length);
                // An RW reply carries the tagged-config wrapper. Its 0x802 item is unwrapped and
                // relabelled as CG so that the same caching code below handles both request forms.
                if (hdr.opCode == RcppNet.Abstractions.OpCode.RW)
                {
                    // The XML tagged profile shouldn't support writes, but if this opCode id signalled
                    // as RW (even though read-only) then the reply will be that of ViprocTaggedConfig format
                    ViprocTaggedConfig vtc = new ViprocTaggedConfig(data);

                    if (vtc != null)
                    {
                        // If the wrapper has no 0x802 item, the header stays RW and the reply counts
                        // as failed (status -1 unless it carries one), so the queue is still answered.
                        ViprocTaggedConfigItem item = vtc.GetItem(0x802);

                        if (item != null)
                        {
                            // Retrieve the 'complete' packet structure for the requested configuration
                            data = item.Payload;
                            // Convert the request to corresponding CG format
                            hdr.opCode = RcppNet.Abstractions.OpCode.CG;
                            // Record the underlying profile number so the response 'CG' item is properly catagorised
                            cfgid = vtc.ConfigID;
                        }
                        else if (hdr.status == 0)
                            hdr.status = -1;
                    }
                }

                // CG replies (direct or unwrapped) and failed replies whose context object is a
                // Camera are processed; anything else falls through without touching the queue.
                if (obj is Camera camera && (hdr.opCode == RcppNet.Abstractions.OpCode.CG || hdr.status != 0))
                {
                    List<ValueOptions> lvo = new List<ValueOptions>();

                    lock (camera.VcaSyncRoot)
                    {
                        // The queue reference is captured under the same lock that LoadValue uses.
                        // A null queue means another reply has already drained it, so this one is
                        // discarded.
                        ConcurrentQueue<ValueOptions> queue = camera.VcaLoadQueue;

                        if (queue == null)
                            // We aren't loading any more
                            return;

                        // Every waiting read is moved into a local list so that their responses
                        // can be sent after the lock is released.
                        while (queue.TryDequeue(out ValueOptions lvt))
                        {
                            lvo.Add(lvt);
                        }

                        // The queue is cleared only if it is still the one that was drained, which
                        // marks the camera as no longer loading and lets the next uncached read
                        // start a new request.
                        if (camera.VcaLoadQueue == queue)
                            camera.VcaLoadQueue = null;

                        // On success, the raw bytes are kept in VcaConfig (used by 'B' reads and
                        // by the write path) and are also handed to Load. A failed reply leaves
                        // the cache as it was.
                        if (hdr.status == 0)
                        {
                            if (!camera.Vca.TryGetValue(cfgid, out VCAConfigProfile vp))
                            {
                                vp = new VCAConfigProfile();
                                camera.Vca[cfgid] = vp;
                            }

                            vp.VcaConfig = data;
                            vp.Load(data);
                        }
                    }

                    // Every queued read receives either the cached answer for cfgid or the
                    // header's status code as an error, never both. A read queued for another
                    // profile is loaded again for its own profile.
                    foreach (ValueOptions lvv in lvo)
                    {
                        if (hdr.status == 0 && GetRequestedProfile(camera, lvv.CommandID) == cfgid)
                            respond(camera, cfgid, lvv);
                        else if (hdr.status == 0)
                            LoadValue(lvv.CommandID, lvv, new IoTarget(camera));
                        else
                            lvv.SendError(hdr.status, "");
                    }
                }
            }
        }

        // Return a response to a query based on primarily the input command id
        private void respond(Camera camera, uint profile, ValueOptions vo)
        {
            // Get the 'path' portion without the leading 'vca:'
            switch (vo.CommandID[4])
            {
                // Tag based info
                case 'C':
                    // A path letter other than C, B or S matches no case, and no response is sent
                    // at all.
                    respondTagInfo(camera, profile, vo);
                    break;
                // Sensitivity mask, obvious got byte array
                case 'B':
                    respondByteArray(camera, profile, vo);
                    break;
                // Special case tags
                case 'S':
                    respondSpecial(camera, profile, vo);
                    break;
            }
        }

        private void respondByteArray(Camera camera, uint profile, ValueOptions vo)
        {
            // Error -1 is sent when the profile has no entry or its raw configuration has not been
            // stored yet.
            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaConfig == null)
            {
                vo.SendError(-1);
            }
            else
            {
                // The whole raw configuration, including its leading four bytes, is returned as a
                // single byte array.
                vo.Tag = camera;
                vo.Device = camera.Device;
                vo.SendResponse(camera.Vca[profile].VcaConfig);
            }
        }

        // Look up the received tagged config for the given id, for example vca:C000C, and
        // return the VcaConfigTag structure
        private VcaConfigTag getTag(Camera camera, uint profile, string id, ValueOptions vo)
        {
            // Hex characters 5 to 8 give the tag number, so "vca:C0060" gives 0x60 (96).
            ushort vtag = Convert.ToUInt16(id.Substring(5, 4), 16); // Leading 'vca:Cxxxx'
            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return null;

            if (!camera.Vca[profile].VcaTags.ContainsKey(vtag))
            {
                // A missing 0x60 tag is not logged; any other missing tag logs a warning. Both
                // cases return null.
                if (vtag != 0x60)
                    CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning " + id + " not found");
                return null;
            }

            byte[] targ = camera.Vca[profile].VcaTags[vtag];
            // The returned object wraps the tag number together with the cached array itself.
            return new VcaConfigTag(vtag, targ);
        }

        // Look up the received tagged config for the given id, for example vca:C000C00, and
        // return the tag value according to the appended specifier ('c', 's', etc)
        private object getTagInfo(Camera camera, uint profile, string id, ValueOptions vo)
        {
            // Return values differ by case: null when the profile is not loaded, false when the
            // tag is missing, the raw array for a bare tag path, true for 'e', and otherwise a
            // number or bool decoded from the bytes.
            object value = null;
            ushort vtag = Convert.ToUInt16(id.Substring(5, 4), 16); // Leading 'vca:Cxxxx'
            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return value;

            if (!camera.Vca[profile].VcaTags.ContainsKey(vtag))
            {
                value = false;
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning " + id + " not found");
                return value;
            }

            // A path of nine characters, such as "vca:C0008", names the tag alone and yields its
            // whole cached byte array.
            if (id.Length < 10)
                return camera.Vca[profile].VcaTags[vtag];

            // The 'e' specifier reports true whenever the tag exists, without reading any byte.
            if (id[9] == 'e')
            {
                value = true;
                return value;
            }

            // Hex characters 10 and 11 give the byte offset, so "vca:C0008s05" reads from byte 5
            // of tag 8.
            int index = Convert.ToInt32(id.Substring(10, 2), 16);
            byte[] targ = camera.Vca[profile].VcaTags[vtag];
            if (targ != null && index < targ.Length)
            {
                int bitNum = 0;
                // Mask specifier e.g. "vca:C0095c0a/3" is for IVA_CTL_ALARM
                // which drops the three (3) most-significant bits of value.
                // This code will yield 0x1F
                byte mask = 0xFF;
                // A "/n" suffix at indexes 12 and 13 shifts the mask right by n bits. It masks
                // only the first byte: the second byte of 's', '%' and 'S' is never masked, and
                // 'u' ignores the mask.
                if (id.Length > 12)
                {
                    bitNum = id[13] - '0';
                    mask >>= bitNum;
                }

                switch (id[9])
                {
                    case 'c':
                        // Gives the masked byte as an int; for example 0xE5 with "/3" gives 0x05.
                        value = (targ[index] & mask);
                        break;
                    case 'C':
                        // Scales a byte to a percentage, so 255 gives 100.0 and 128 gives about
                        // 50.2; the result is a double.
                        value = (float)(targ[index] & mask) / 2.55;
                        break;
                    case 's':
                        // Reads a big-endian 16-bit value: bytes 0x01, 0x2C give 300.
                        value = ((targ[index] & mask) << 8) + targ[index + 1];
                        break;
                    case '%':
                        // Scales a big-endian 16-bit value so that 32768 (0x8000) gives 100.0.
                        value = (float)(((ushort)(targ[index] & mask) << 8) + targ[index + 1]) / 327.68;
                        break;
                    case 'S':
                        // Divides a big-endian 16-bit value by 100: bytes 0x01, 0x2C give 3.0.
                        value = (float)(((ushort)(targ[index] & mask) << 8) + targ[index + 1]) / 100.0;
                        break;
                    case 'u':
                        // Reads four big-endian bytes as an unsigned 32-bit value.
                        value = ((uint)targ[index] << 24) + ((uint)targ[index + 1] << 16) + ((uint)targ[index + 2] << 8) + (uint)targ[index + 3];
                        break;
                    case 'b':
                    case 'B':
                    case 'n':
                        // Reset the mask and build a new one per bit
                        mask = 0;
                        // Each character from index 13 up to a "p" profile suffix is a bit number,
                        // so "vca:C0012b02/05" builds mask 0x21. The result is true if any of those
                        // bits is set.
                        for (int i = 13; i < id.Length && id[i] != 'p'; i++)
                        {
                            bitNum = id[i] - '0';
                            mask |= (byte)(1 << bitNum);
                        }
                        value = (targ[index] & mask) != 0;
                        break;
                    default:
                        break;
                }
            }

            // An unknown specifier, or an offset at or past the end of the array, leaves value
            // null.
            return value;
        }

        // Special case - return capabilities (e.g. "vca:SCap0a")
        private string getDeviceCapabilities(Camera camera, uint profile, byte capability, ValueOptions vo)
        {
            // Reads tag 0x1F, where each byte holds a capability number in its upper seven bits
            // and an enabled flag in bit 0. Byte 0x15 means capability 10 (0x0a) is enabled, so
            // "vca:SCap0a" gives "1".
            string retval = "0";
            ushort vtag = 0x1F;

            // An empty string means the capability could not be determined, while "0" means the
            // list was read and contains no enabled entry for that number.
            if (!camera.Vca.ContainsKey(profile) || camera.Vca[profile].VcaTags == null)
                return "";

            if (!camera.Vca[profile].VcaTags.ContainsKey(vtag))
            {
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Warning DeviceCapability not found");
                return "";
            }

            byte[] targ = camera.Vca[profile].VcaTags[vtag];
            if (targ != null)
            {
                // Caller is expecting a 'true' or 'false' value (although it shows as one or zero)
                for (int i = 0; i < targ.Length; i++)
                {
                    // The loop does not stop at the first match; any enabled entry for the
                    // capability makes the result "1".
                    if (((targ[i] >> 1) == capability) && ((targ[i] & 1) != 0))
                    {
                        retval = "1";
                    }
                }
            }

            return retval;
        }

        // Special handling - fix up/compute returned property information to match expected format
        private void respondTagInfo(Camera camera, uint profile, ValueOptions vo)
        {
            // An unrecognised specifier leaves result empty, and that empty string is what gets
            // sent.
            string result = "";
            object value = getTagInfo(camera, profile, vo.CommandID, vo);

            // A bare tag path sends the raw byte array instead of a string, matching the
            // whole-array replacement in saveTagInfo.
            if (vo.CommandID.Length < 10)
            {
                vo.SendResponse(value);
                return;
            }

            switch (vo.CommandID[9])
            {
                case '%':
                case 'C':
                case 'S':
                case 'c':
                case 's':
                case 'u':
                    // Uses the invariant culture so the decimal point is always '.', which matches
                    // the invariant parsing in saveTagInfo. A missing tag (value false) is sent as
                    // "False".
                    result = value != null ? Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) : "";
                    break;
                case 'b':
                case 'B':
                case 'e':
                    // A missing or unloaded tag is reported as "False".
                    result = value != null && Convert.ToBoolean(value) ? "True" : "False";
                    break;
                case 'n':
                    // 'n' bits are inverted: a set bit is shown as "False" and a clear bit as
                    // "True", matching how saveTagInfo writes them.
                    result = value != null && Convert.ToBoolean(value) ? "False" : "True";
                    break;
            }

            vo.SendResponse(result);
        }
        #endregion

        #region Helper functions for tagged config

        // Copy the given tag into new array (and 'fix' to ignore initial tag type byte)
        private byte[] CopyTag(byte[] value, ushort tag)
        {
            // Returns null when the tag is absent or its entry is cut short, and
            // saveSensitivityArray reports either case as an invalid tag.
            byte[] new_value = null;
            TagHeader header = new TagHeader();
            // The walk skips a four-byte prefix, then steps over entries made of a four-byte
            // header and size bytes of payload. It stops at a zero size, such as the all-zero
            // terminator that SaveInternal writes.
            for (int i = 4; header.set(value, i).size != 0; i += header.size + 4)
            {
                // An entry whose payload would run past the end of the array ends the search, and
                // null is returned.
                if (i + 4 + header.size > value.Length)
                {
                    // broken structure
                    break;
                }

                if (header.tag == tag)
                {
                    // Only the payload is copied; the header is not included.
                    new_value = new byte[header.size];
                    Array.Copy(value, i + 4, new_value, 0, header.size);
                    break;
                }
            }
            return new_value;
        }
        #endregion


        // Trigger save operations on VCA controls. A short period of time is allowed to elapse to ensure the editor
        // loses focus before the value is read/sent.
        private List<(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl)> m_pendingSaves = new List<(object, string, ValueOptions, IIoTarget, IDynControl)>();
        /// <summary>
        /// Holds the debounce timer; it is replaced on every SaveValue and discarded once the batch
        /// starts.
        /// </summary>
        private Timer m_saveTimer;
        /// <summary>
        /// Guards both m_pendingSaves and m_saveTimer, which the caller's thread and the timer
        /// callback both touch.
        /// </summary>
        private readonly object m_saveLock = new object();

        /// <summary>
        /// Saves are only queued here; nothing is written until 100 ms pass with no further call.
        /// </summary>
        public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            lock (m_saveLock)
            {
                // Add to pending saves
                m_pendingSaves.Add((val, id, vo, ioTarget, dynControl));

                // Reset timer
                m_saveTimer?.Dispose();
                // Each call discards the previous timer and starts a new one-shot 100 ms timer. A
                // burst of edits therefore becomes one batch, and the batch runs on a thread-pool
                // thread.
                m_saveTimer = new Timer(async _ =>
                {
                    await ProcessPendingSaves();
                }, null, 100, Timeout.Infinite);
            }
        }

        // Need access to data after save, so this is an 'update' of the version in ViprocTextControlInfo
        // But reversed in order to match how the InfoPanel briefly shows the new value
        private Dictionary<CameraProfile, ConcurrentQueue<ValueOptions>> saveQueue = new Dictionary<CameraProfile, ConcurrentQueue<ValueOptions>>();

        /// <summary>
        /// Applies a batch in three steps: take the pending saves, apply each to the cached tags
        /// (which fills saveQueue), then drain saveQueue into one bulk write per camera profile.
        /// </summary>
        private async Task ProcessPendingSaves()
        {
            List<(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl)> currentSaves;
            lock (m_saveLock)
            {
                // Clone and clear pending saves
                currentSaves = new List<(object, string, ValueOptions, IIoTarget, IDynControl)>(m_pendingSaves);
                m_pendingSaves.Clear();
                // The timer that fired is disposed here, so a SaveValue arriving after this point
                // starts a fresh batch.
                m_saveTimer?.Dispose();
                m_saveTimer = null;
            }

            // An empty batch, for example when another callback has already taken the list, does
            // nothing.
            if (currentSaves.Count <= 0)
                return;

            // Process all accumulated saves
            foreach (var save in currentSaves)
            {
                // Edits are applied one at a time in arrival order, so a later edit to the same
                // byte overwrites an earlier one before anything is written.
                await SaveValueInternal(save.val, save.id, save.vo, save.ioTarget, save.dynControl);
            }

            // We need to be able to attribute the returned error to the correct save value context, so
            // unfortunately have to keep an updated structure (like in ViprocTextControlInfo).
            // Fortunately, we can exploit that a bulk update will return the same error for all updates within
            // the bulk so only the Camera (device) and profile are really required in this context (plus the
            // command id associated with the ValueOptions) to be able to extend the error with related info for
            // the panel indicator button popup - (CameraID, TableID) is not sufficient since there are multiple
            // tables (i.e. window-in-window)
            // The associated infra structure is up, but we could consider having a table hierarchy keyed with
            // the command path.
            Dictionary<CameraProfile, List<ValueOptions>> targets = new Dictionary<CameraProfile, List<ValueOptions>>();

            // Ensure we have a lock because we are about to modify the existing saveQueue
            lock (saveQueue)
            {
                // Reset new save queue context
                foreach (KeyValuePair<CameraProfile, ConcurrentQueue<ValueOptions>> targPair in saveQueue)
                {
                    // Each camera profile's queue is drained into a list of options that will
                    // share the single result of that profile's write.
                    List<ValueOptions> valueOptions = new List<ValueOptions>();

                    while (targPair.Value.TryDequeue(out ValueOptions item))
                    {
                        // Ignore any with current errors against them, since the save request will not have been made
                        if (!item.Error)
                            valueOptions.Add(item);
                    }

                    // A profile whose options were all dropped for errors still gets an entry with
                    // an empty list, so its configuration is still written.
                    targets.Add(targPair.Key, valueOptions);
                }

                // Clearing inside the lock makes edits queued after this point part of the next
                // batch.
                saveQueue.Clear();
            }

            // Process any and all pending bulk save operations 
            if (targets.Count > 0)
                SaveInternal(targets);
        }

        /// <summary>
        /// Resolves the profile for each camera, makes sure its configuration is cached, and then
        /// applies the edit to the cached tags under the saveQueue lock.
        /// </summary>
        private async Task SaveValueInternal(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
            if (ioTarget == null)
            {
                // Default ioTarget to all target cameras
                ioTarget = Targets;
            }
            vo.CommandID = id;

            foreach (Camera camera in ioTarget.Cameras)
            {
                // Graphical editors may not have locked the profile (for example, to enforce save while in use)
                // so use current as default
                uint profile = 0;
                // Unlike GetRequestedProfile, a pending lock is not considered here; without an
                // explicit "p" suffix or a current lock, profile 0 is used.
                if (id.Length > 15 && id[14] == 'p')
                    profile = Convert.ToUInt32(id.Substring(15));
                else if (camera.Lock.CurrentProfile != -1)
                    profile = (uint)camera.Lock.CurrentProfile;

                // First ensure we actually have a valid configuration to save, otherwise load it also
                if (!camera.Vca.TryGetValue(profile, out VCAConfigProfile vp) || vp.VcaTags == null || vp.VcaConfig == null)
                {
                    // Cameras whose profile is not fully cached are loaded one after another, and
                    // all of this happens before any edit is applied.
                    await camera.GetProfileConfig(profile);
                }
            }

            // Now modify the active configuration with the new value
            lock (saveQueue)
            {
                // The profile is resolved again inside the lock, and edits are applied and
                // enqueued while saveQueue is held so that ProcessPendingSaves cannot drain a
                // half-updated set.
                foreach (Camera camera in ioTarget.Cameras)
                {
                    // Graphical editors may not have locked the profile (for example, to enforce save while in use)
                    // so use current as default
                    uint profile = 0;
                    if (id.Length > 15 && id[14] == 'p')
                        profile = Convert.ToUInt32(id.Substring(15));
                    else if (camera.Lock.CurrentProfile != -1)
                        profile = (uint)camera.Lock.CurrentProfile;

                    // The same path letters as respond are used; any other letter makes no change
                    // and sends no response.
                    switch (id[4])
                    {
                        case 'C':
                            saveTagInfo(val, camera, profile, id, vo);
                            break;
                        case 'B':
                            // All sensitivity masks have 'vca:B' as the first 5 chars followed by the tag index
                            ushort vtag = Convert.ToUInt16(id.Substring(5, 4), 16);
                            // 'B' values are expected to be byte arrays holding a tagged
                            // structure, from which saveSensitivityArray extracts the one tag it
                            // needs.
                            saveSensitivityArray((byte[])val, camera, profile, vo, vtag);
                            break;
                        case 'S':
                            // Special values are passed on as strings whatever type the editor
                            // supplied.
                            saveSpecial(val.ToString(), camera, profile, id, vo);
                            break;
                    }
                }
            }
        }

        // Lock specified profile in persist mode only (so not for save)
        private async Task<bool> LockProfile(Camera camera, uint profile)
        {
            // Profile 0 needs no explicit lock and always reports success.
            if (profile != 0)
            {
                // Check if we already loaded
                if (camera.Lock.CurrentProfile != (long)profile)
                {
                    // The completion source turns the protocol callback into an awaitable result.
                    TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                    RcppNet.Wrapper.RcpOutputStream output = new RcppNet.Wrapper.RcpOutputStream();
                    output.writeULong(profile);
                    // A SetCfgLock request carrying the profile number is sent, and the reply
                    // arrives on the protocol callback thread.
                    camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppNet.Abstractions.OpCode.SetCfgLock, output,
                        (o,h,p) =>
                        {
                            // Only status 0x03 counts as failure; every other status, including
                            // nonzero ones, completes the lock as true.
                            tcs.SetResult(h.status != 0x03);
                        }, null);

                    await tcs.Task;
                    // Return the now completed result
                    return tcs.Task.Result; // true is Success, but Busy ('false') indicates Protocol Change required
                }
                return true; // Already locked so 'Success
            }
            return true; // Implicit lock so 'Success'
        }

        // Unlock specified profile in persist mode only
        private async Task<bool> UnlockProfile(Camera camera, uint profile)
        {
            // Unlock ignores the profile, but for clarity we'll still use the one specified to avoid
            // ambiguity
            if (profile != 0)
            {
                // Mirrors LockProfile: a SetCfgUnlock carrying the profile number is sent, and
                // status 0x03 is the only failure.
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                RcppNet.Wrapper.RcpOutputStream output = new RcppNet.Wrapper.RcpOutputStream();
                output.writeULong(profile);
                camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppNet.Abstractions.OpCode.SetCfgUnlock, output,
                    (o, h, p) =>
                    { 
                        tcs.SetResult(h.status != 0x03);
                    }, null);

                await tcs.Task;
                // Return the now completed result
                return tcs.Task.Result; // true is Success, but Busy ('false') indicates error
            }
            return true; // Implicit unlock so 'Success'
        }
        /// <summary>
        /// Writes each queued camera profile as one complete configuration and answers all of that
        /// profile's options with a single result. The method is async void, so callers do not wait
        /// for it and any result is reported only through the options.
        /// </summary>
        private async void SaveInternal(Dictionary<CameraProfile, List<ValueOptions>> targets)
        {
            foreach (var pair in targets)
            {
                CameraProfile cp = pair.Key;
                List<ValueOptions> valueOptions = pair.Value;

                Camera camera = cp.camera;
                // The profile comes from the key built by saveTagInfo or saveSensitivityArray, so
                // it is the profile that the edits were applied to.
                uint profile = cp.profile;

                // Ensure we don't clobber another instance (yes, in the controller we specific Active (0) if
                // nothing is currently selected, but in here maybe the caller hasn't gone via that path
                // (an 'old' program version for example))
                if (!camera.Vca.TryGetValue(profile, out VCAConfigProfile vp) || vp.VcaTags == null || vp.VcaConfig == null)
                {
                    // If we have no active profile then that's bad and the caller has
                    // gone away, so report an error...
                    SendError(valueOptions, "Invalid operation error - values not yet loaded");
                    // Reports the error to every option in this group and moves on to the next
                    // camera profile.
                    continue;
                }

                // A value of -1 means no profile switch was made, so no restore is needed after
                // the write.
                int currentProfile = -1;

                // Lock the profile if required - importantly always lock the current so we can exit after
                // with profile in correct state
                if (camera.Lock.CurrentProfile != (long)profile)
                {
                    // Remembers the previously locked profile so it can be restored later. For
                    // example, with profile 1 locked and a save for profile 2, the sequence is
                    // lock 2, write, unlock 2, lock 1.
                    currentProfile = camera.Lock.CurrentProfile;
                    if (!await LockProfile(camera, profile))
                    {
                        // If we can't lock then there's no point in trying further...
                        SendError(valueOptions, "Camera profile not locked");
                        continue;
                    }
                }

                try
                {
                    // Build the complete configuration for the profile
                    RcppNet.Wrapper.RcpOutputStream output = new RcppNet.Wrapper.RcpOutputStream();
                    // The first four bytes of the cached raw configuration are copied unchanged as
                    // the prefix, which is the same four bytes that CopyTag skips.
                    output.write(vp.VcaConfig, 0, 4);
                    // Every cached tag is written, not only the edited ones, so the request
                    // carries the profile's entire configuration.
                    foreach (ushort vtag in vp.VcaTags.Keys)
                    {
                        byte[] targ = vp.VcaTags[vtag];

                        output.writeUShort(vtag);
                        // Each entry is written as a 16-bit tag, then a 16-bit length, then the
                        // payload, the same shape that CopyTag walks.
                        output.writeUShort((ushort)((targ == null) ? 0 : targ.Length));    // Length = 0 for deleted tag
                        if (targ != null)
                            output.write(targ, 0, targ.Length);
                    }

                    // Four zero bytes end the list; they read as a header of tag 0 with size 0.
                    output.writeInt(0);

                    // Write the new configuration - synchronously, return async
                    // The error callback will be in thread of Rcp validation as before
                    TaskCompletionSource<(bool responseOK, byte[] data)> tcs = new TaskCompletionSource<(bool, byte[] data)>();
                    // The write uses the VC opcode and addresses the camera by its ID, and the
                    // callback captures both the status and the reply bytes.
                    camera.Device.RcppDeviceClass?.Client?.sendRequest(0, RcppNet.Abstractions.OpCode.VC, 0, (ushort)camera.ID, output,
                        (o, h, p) =>
                        {
                            // As with locking, only status 0x03 is treated as a failed write.
                            bool responseOK = h.status != 0x3;
                            // Assume always data case for VC
                            byte[] data = new byte[p.available()];
                            p.read(data, 0, data.Length);
                            tcs.SetResult((responseOK, data));
                        }, null);

                    (bool responseOK, byte[] data) result = await tcs.Task;

                    // A failed write reports the error to every option in the group and skips the
                    // profile restore and the cache reset.
                    if (!result.responseOK)
                    {
                        SendError(valueOptions, "Configuration can not be written");
                        continue;
                    }

                    // If we changed the profile, reset it
                    if (currentProfile != -1)
                    {
                        // The edited profile is released before the previously locked one is
                        // locked again.
                        if (!await UnlockProfile(camera, profile))
                        {
                            SendError(valueOptions, "Camera profile unlock failed");
                            continue;
                        }

                        if (!await LockProfile(camera, (uint)currentProfile))
                        {
                            SendError(valueOptions, "Camera profile lock failed");
                            continue;
                        }
                    }

                    // Finally send the value callback(s)
                    foreach (ValueOptions vv in valueOptions)
                    {
                        // Each option is marked as a write and receives the camera's reply bytes,
                        // and this happens before the cached configuration is reset.
                        vv.IsReadOperation = false;
                        vv.SendResponse(result.data);
                    }

                    // We've succeeded - clear the configuration so next load gets 'atomically' updated version
                    camera.VcaConfigReset();
                }
                catch (Exception)
                {
                }
            }
        }

        // Specific save operation to handle copy/update of VCA sensitivity mask
        private void saveSensitivityArray(byte[] val, Camera camera, uint profile, ValueOptions vo, ushort tag)
        {
            // Any error is reported as status -1; the error text is not forwarded to the caller.
            string error = null;
            // Store the region mask in the requested profile
            if (camera.Vca[profile].VcaTags == null || !camera.Vca[profile].VcaTags.ContainsKey(tag))
            {
                error = "Tag " + tag.ToString("x") + "not found";
            }
            else
            {
                // First extract only the array from the arriving structure - we don't want or need
                // images to be stored as part of the parameters, and we also can't process the
                // then overly large structure we send to the service when we save it!
                byte[] new_value = CopyTag(val, tag);
                // A null result means the tag was missing or cut short in the arriving structure.
                if (new_value != null)
                {
                    // Different array types have different format (per region versus per row) and so
                    // skip the appropriate prefix before copying
                    int start = 0;
                    int end = 0;
                    // For tags 18, 73 and 78, each array's first byte plus 5 gives the length of
                    // its prefix, computed separately for the arriving and the cached array. For
                    // example, a first byte of 2 gives a prefix of 7.
                    if (tag == 18 ||
                        tag == 73 ||
                        tag == 78)
                    {
                        start = new_value[0] + 5;
                        end = camera.Vca[profile].VcaTags[tag][0] + 5;
                    }
                    else if (tag == 8)
                    {
                        // Tag 8 has a fixed nine-byte prefix on both sides, and every other tag
                        // has no prefix.
                        start = 9;
                        end = 9;
                    }

                    // When the data after the prefixes is the same length, it is copied into the
                    // cached array in place, and the cached prefix is kept.
                    if (new_value.Length - start == camera.Vca[profile].VcaTags[tag].Length - end)
                    {
                        Array.Copy(new_value, start, camera.Vca[profile].VcaTags[tag], end, new_value.Length - start);
                    }
                    else if (tag == 73 ||
                             tag == 78)
                    {
                        // IntenTreshSens has different region numbering in the VMD and VCA profile and region number 0 was given to 32.
                        // Fix on camera will be done in 8.12
                        byte[] ot = camera.Vca[profile].VcaTags[tag];
                        // For tags 73 and 78 of differing lengths, a new array the length of the
                        // arriving data replaces the cached one. It keeps the cached prefix of end
                        // bytes and then the arriving data after start.
                        camera.Vca[profile].VcaTags[tag] = new byte[new_value.Length];
                        Array.Copy(ot, 0, camera.Vca[profile].VcaTags[tag], 0, end);
                        Array.Copy(new_value, start, camera.Vca[profile].VcaTags[tag], end, new_value.Length - start);
                    }
                    else
                    {
                        error = "Sensitivity mask mismatch";
                    }
                }
                else
                    error = "Invalid tag " + tag.ToString("x");
            }
            if (error != null)
            {
                // On failure nothing is queued, so this option takes no part in the bulk write.
                vo.SendError(-1);
            }
            else
            {
                // The caller holds the saveQueue lock, so adding the key and enqueuing the option
                // happen together.
                CameraProfile cp = new CameraProfile(camera, profile);

                if (!saveQueue.ContainsKey(cp))
                    saveQueue[cp] = new ConcurrentQueue<ValueOptions>();

                saveQueue[cp].Enqueue(vo);
            }
        }

        // setting the tagged items of the xml file
        private void saveTagInfo(object obj, Camera camera, uint profile, string id, ValueOptions vo)
        {
            // Writes one value into the cached tag bytes, using the same path grammar that
            // getTagInfo reads.
            string error = null;
            ushort vtag = Convert.ToUInt16(id.Substring(5, 4), 16); // Leading 'vca:Cxxxx'
            byte[] targ = null;
            try
            {
                // A missing profile or tag throws here, is logged, and leaves targ null, which is
                // then reported below as a tag mismatch.
                targ = camera.Vca[profile].VcaTags[vtag];
            }
            catch (Exception)
            {
                CmLog.Log(LoggingType.Warning, "VcaProtocolManager: Error " + id + " cannot be written.");
            }

            int index = 0;
            // The offset is read only when the path reaches index 11; for example "vca:C0008s05"
            // gives byte 5, and shorter paths use byte 0.
            if (id.Length > 11)
                index = Convert.ToInt32(id.Substring(10, 2), 16);

            // The offset is checked against the first byte only; multi-byte specifiers also write
            // the bytes after it.
            if (targ == null || index >= targ.Length)
            {
                error = "Tag mismatch";
            }
            else if (id.Length < 10)
            { 
                // A bare tag path replaces the whole cached array with the given byte array. The
                // tag must already exist because of the check above.
                camera.Vca[profile].VcaTags[vtag] = (byte[])obj;
            } 
            else if (id[9] == 'e')
            {
                // Spoof enabled (readonly) setting, without sending anything to camera
                // as the camera tag is R/O
                return;
            }
            else
            {
                // The value is handled as text, so booleans are read by their first character ('T'
                // for true) and numbers are parsed from the string.
                string sobj = obj.ToString();
                int bitNum = 0;
                byte mask = 255;

                // The "/n" suffix gives the same right-shifted mask as in getTagInfo, so only the
                // low 8 - n bits of the first byte are changed.
                if (id.Length > 12)
                {
                    bitNum = id[13] - '0';
                    mask >>= bitNum;
                }

                switch (id[9])
                {
                    case 'C':
                        {
                            // AllowDecimalPoint permits no sign. A failed parse leaves 0. For
                            // example "50" gives 127.5, which truncates to 127, and "100" gives
                            // 255.
                            float.TryParse(sobj, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out float val);
                            byte b = (byte)(val * 2.55);
                            // Bits outside the mask keep their cached value, and only the masked
                            // bits take the new value.
                            targ[index] = (byte)((targ[index] & ~mask) | ((b) & mask));
                        }
                        break;
                    case 'c':
                        // The text is converted as a 16-bit signed number and then masked into the
                        // byte; text that is no such number is reported as an error.
                        if (!short.TryParse(sobj, out short cval)) { error = "Invalid value"; break; }
                        targ[index] = (byte)((targ[index] & ~mask) | (cval & mask));
                        break;
                    case 's':
                        {
                            // Writes big-endian: the high byte is merged through the mask and the
                            // low byte is written whole, so 300 gives 0x01, 0x2C. Text that is no
                            // unsigned 16-bit number is reported as an error.
                            if (!ushort.TryParse(sobj, out ushort val)) { error = "Invalid value"; break; }
                            targ[index] = (byte)((targ[index] & ~mask) | ((val >> 8) & mask));
                            targ[index + 1] = (byte)val;
                        }
                        break;
                    case '%':
                        {
                            float.TryParse(sobj, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out float fv);
                            // The inverse of the '%' read: 100 gives 32768, which is written as
                            // 0x80, 0x00.
                            ushort val = (ushort)(fv * 327.68);
                            targ[index] = (byte)((targ[index] & ~mask) | ((val >> 8) & mask));
                            targ[index + 1] = (byte)val;
                        }
                        break;
                    case 'S':
                        {
                            float.TryParse(sobj, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out float fv);
                            // The inverse of the 'S' read: 3.0 gives 300, which is written as
                            // 0x01, 0x2C.
                            ushort val = (ushort)(fv * 100);
                            targ[index] = (byte)((targ[index] & ~mask) | ((val >> 8) & mask));
                            targ[index + 1] = (byte)val;
                        }
                        break;
                    case 'u':
                        {
                            // Writes four big-endian bytes, each ANDed with the mask; unlike the
                            // other cases, cached bits outside the mask are not kept. Text that is
                            // no unsigned 32-bit number is reported as an error.
                            if (!uint.TryParse(sobj, out uint val)) { error = "Invalid value"; break; }
                            targ[index] = (byte)((val >> 24) & mask);
                            targ[index + 1] = (byte)((val >> 16) & mask);
                            targ[index + 2] = (byte)((val >> 8) & mask);
                            targ[index + 3] = (byte)((val) & (byte)mask);
                        }
                        break;
                    // The bit number is taken from index 13 when a suffix is present, and
                    // otherwise bit 0 is used.
                    case 'n':
                        {
                            // Set to 0 for true and 1 for false
                            if (sobj[0] == 'T')
                                targ[index] = (byte)(targ[index] & ~(1 << bitNum));
                            else
                                targ[index] = (byte)(targ[index] | (1 << bitNum));
                        }
                        break;
                    case 'b':
                    {
                            // The same bit list as getTagInfo: every listed bit is set for "T…"
                            // and cleared otherwise.
                            mask = 0;
                            for (int i = 13; i < id.Length && id[i] != 'p'; i++)
                            {
                                bitNum = id[i] - '0';
                                mask |= (byte)(1 << bitNum);
                            }

                            if (sobj[0] == 'T')
                                targ[index] = (byte)(targ[index] | mask);
                            else
                                targ[index] = (byte)(targ[index] & ~mask);
                        }
                        break;
                    case 'B':
                        // Two adjacent bits, bitNum and bitNum + 1, are set or cleared together;
                        // "/2" affects bits 2 and 3 (0x0C).
                        if (sobj[0] == 'T')
                        {
                            targ[index] = (byte)(targ[index] | (1 << bitNum));
                            targ[index] = (byte)(targ[index] | (1 << (bitNum + 1)));
                        }
                        else
                        {
                            targ[index] = (byte)(targ[index] & ~(1 << bitNum));
                            targ[index] = (byte)(targ[index] & ~(1 << (bitNum + 1)));
                        }
                        break;
                    default:
                        // An unknown specifier makes no change and is reported as -1. An 'e' path
                        // returns earlier and is neither queued nor answered.
                        error = "Unknown operation";
                        break;
                }
            }
            if (error != null)
            {
                // Any error is reported as status -1, and nothing is queued for a bulk write.
                vo.SendError(-1);
            }
            else
            {
                CameraProfile cp = new CameraProfile(camera, profile);

                if (!saveQueue.ContainsKey(cp))
                    saveQueue[cp] = new ConcurrentQueue<ValueOptions>();

                saveQueue[cp].Enqueue(vo);
            }
        }

        // Function to handle responding to special cases
        private void respondSpecial(Camera camera, uint profile, ValueOptions vo)
        {
            // Every branch ends by sending value, so an unknown path or a lookup failure produces
            // an empty string rather than an exception.
            string value = "";
            // Handling device capability
            if (vo.CommandID.StartsWith("vca:SCap"))
            {
                // The hex digits after "vca:SCap" give the capability number, so "vca:SCap0a" asks
                // for capability 10.
                byte capability = Convert.ToByte(vo.CommandID.Substring(8), 16);
                value = getDeviceCapabilities(camera, profile, capability, vo);
            }
            else
            {
                switch (vo.CommandID)
                {
                    case "vca:SMotionSens": // Motion Sensitivity
                        // Reads the 16-bit value at byte 5 of tag 8 and shows it as a percentage:
                        // a raw value of 1216 gives 52.
                        object rawSensitivity = getTagInfo(camera, profile, "vca:C0008s05", vo);
                        if (rawSensitivity != null)
                        {
                            try
                            {
                                int sensitivity = GetAlarmSensitivityPercent(Convert.ToUInt16(rawSensitivity));
                                value = sensitivity.ToString();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;
                    case "vca:SNoise": // Noise Level
                        {
                            // Byte 0 of tag 0x47 decides the level. With bit 0x80 clear the result
                            // is "0"; with 0x80 and 0x40 both set it is "2"; with 0x80 alone it
                            // depends on byte 0 of tag 0x46 and on the device software version. A
                            // missing tag converts to 0 and gives "0".
                            byte lenadj = Convert.ToByte(getTagInfo(camera, profile, "vca:C0047c00", vo));
                            // ignore other bits
                            if ((lenadj & 0x80) == 0)
                            {
                                // noise bit not set on camera
                                value = "0";
                            }
                            else
                            {
                                // colour noise set on camera -> value = 2 on controller
                                if ((lenadj & 0x40) != 0)
                                    value = "2";
                                else
                                {
                                    // low noise only
                                    byte cam = Convert.ToByte(getTagInfo(camera, profile, "vca:C0046c00", vo));
                                    // MI7 and all MI5 camera supports noise level low
                                    if (cam == 2 || cam == 3 || cam == 5 || camera.Device.SWVersionInt >= 0x940)
                                        value = "1";
                                    else
                                        value = "2";
                                }
                            }
                        }
                        break;
                    case "vca:SCells": // Sensitivity Cells
                        try
                        {
                            // Multiplies bytes 9 and 10 of tag 8 together, so 22 by 18 gives
                            // "396". A missing tag converts to 0 and gives "0".
                            uint width = Convert.ToUInt32(getTagInfo(camera, profile, "vca:C0008c09", vo));
                            uint height = Convert.ToUInt32(getTagInfo(camera, profile, "vca:C0008c0a", vo));
                            uint cells = width * height;
                            value = cells.ToString();
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "vca:STrackingMode": // Tracking target type (return tracking mode)
                        {
                            // Returns byte 0 of tag 0x46 unchanged, as text.
                            value = getTagInfo(camera, profile, "vca:C0046c00", vo)?.ToString();
                        }
                        break;
                    case "vca:STriggerMin": // Trigger Area
                        // The default stays in place when tag 0x60 is missing or the range lookup
                        // throws.
                        value = "5"; // (MAXBALIP-3421) GUI behaviour is to have the minimum as '5'
                        try
                        {
                            // Determine type of TOA needed with corresponding size
                            VcaConfigTag ct = getTag(camera, profile, "vca:C0060", vo);
                            if (ct != null)
                            {
                                // The limit is taken from tag 0x60 through VcaParameterRange using
                                // the AREA type.
                                uint min = new VcaParameterRange(ct).Min(VcaParameterRange.Type.AREA);
                                value = min.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "vca:STriggerMax": // Trigger Area
                        // As with STriggerMin, the fixed default stays when tag 0x60 is absent or
                        // the lookup fails.
                        value = "9999"; // (MAXBALIP-3421) GUI behaviour is to have the maximum as '9999'
                        try
                        {
                            // Determine type of TOA needed with corresponding size
                            VcaConfigTag ct = getTag(camera, profile, "vca:C0060", vo);
                            if (ct != null)
                            {
                                uint max = new VcaParameterRange(ct).Max(VcaParameterRange.Type.AREA);
                                value = max.ToString();
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    case "vca:SOrient": // Camera orientation
                        // The 32-bit value in tag 0x5b is converted to degrees, so 2^30 gives
                        // "90".
                        object rawOrientation = getTagInfo(camera, profile, "vca:C005bu00", vo);
                        if (rawOrientation != null)
                        {
                            try
                            {
                                value = GetOrientationDegree(Convert.ToUInt32(rawOrientation));
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;
                    default:
                        // Not recognised, return empty string to indicate failure (no exception)
                        break;
                }
            }

            // Exactly one response is sent for every special read.
            vo.SendResponse(value);
        }

        // Function to handle saving special cases
        private void saveSpecial(string val, Camera camera, uint profile, string id, ValueOptions vo)
        {
                // Only the default case sends this empty value. The handled cases queue through
                // saveTagInfo instead, and if they throw, no response is sent.
                string value = "";
            switch (id)
            {
                case "vca:SOrient": // Camera Orientation 
                    try
                    {
                        // The degree text is converted to raw units and written as the 32-bit
                        // value of tag 0x5b.
                        string v = GetOrientationRaw(val);
                        saveTagInfo(v, camera, profile, "vca:C005bu00", vo);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "vca:SMotionSens": // Motion Sensitivity
                    try
                    {
                        // The percentage is converted back to the raw 16-bit value at byte 5 of
                        // tag 8; 52 gives 1216.
                        string v = GetAlarmSensitivityRaw(Convert.ToInt32(val)).ToString();
                        saveTagInfo(v, camera, profile, "vca:C0008s05", vo);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "vca:SNoise": // Noise Level
                    try
                    {
                        // Default to no specific tuning in the 'color' word
                        string v = "0";
                        // The noise levels defined in the GUI don't match the VCA defined levels
                        if (val == "1")
                        {
                            // Enable support for "Low Noise" settings by ORing this with the other bits
                            v = "128";
                        }
                        else if (val == "2")
                        {
                            // Enable "Colour Noise" as the VCA only knows about "Colour Noise"
                            // Will be forced to "Low" only if noise bit isn't set
                            v = "192";
                        }
                        // The chosen value replaces the entire byte 0 of tag 0x47, because the
                        // path has no mask suffix.
                        saveTagInfo(v, camera, profile, "vca:C0047c00", vo);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                default:
                    // An unrecognised special path is answered straight away with an empty string,
                    // and nothing is saved.
                    vo.SendResponse(value);
                    break;
            }
        }


        private void SendError(IEnumerable<ValueOptions> opts, string error)
        {
            foreach (ValueOptions lvv in opts)
            {
                // Every option receives the same status -1 together with the text, since a bulk
                // write either succeeds or fails as a whole.
                lvv.SendError(-1, error);
            }
        }
       
        #region Conversions

        public int GetAlarmSensitivityRaw(int val)
        {
            int sval = val;
            // The scale is inverted before the curve is applied: 100% gives 1 and then raw 5, 1%
            // gives 100 and then raw 4999, and 52% gives 49 and then raw 1216.
            sval = 101 - sval;
            return lin2log(sval);
            ;
        }

        public int GetAlarmSensitivityPercent(int logvalue)
        {
            // Inverts the curve, then the scale, so that raw 1216 gives 49 and then 52%, which
            // round-trips GetAlarmSensitivityRaw.
            int val = log2lin(logvalue);
            val = 101 - val;
            return val;

        }

        /// <summary>
        /// Degrees are normalised into the range 0 to 360 and rounded to tenths, then scaled so
        /// that 3600 tenths fill 2^32. For example, 90 becomes 900, then 900 &lt;&lt; 29 gives
        /// 483183820800, and dividing by 450 gives 2^30.
        /// </summary>
        public string GetOrientationRaw(string sval)
        {
            // For now we expect this to be a floating point string
            if (float.TryParse(sval, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float val))
            {
                while (val < 0.0) val += 360;
                while (val >= 360.0) val -= 360;
                // Want to round to nearest 0.1 degree, so scale up by 10 to get nearest integer
                // After scaling, units are the protocol units (3600 tenths of a degree per 2^32)
                return ((uint)(((ulong)(uint)(val * 10.0f + 0.5f) << 29) / 450)).ToString();
            }

            // Text that does not parse as a number saves raw orientation 0.
            return "0";
        }

        public string GetOrientationDegree(uint val)
        {
            // Adding 2^28 before the shift by 29 rounds to the nearest tenth of a degree. For
            // example, 2^30 times 450 plus 2^28 gives 483452256256, shifting by 29 gives 900, and
            // the result is "90".
            return ((float)((ulong)val * 450 + (1UL << 28) >> 29) / 10.0f).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

        #region Lin2Log

        ///=============================================================================
        ///x value -> 0-100
        ///y value -> 4-4999
        ///Polynomial curve approximation using 3 point
        ///y = 0.4945x2 + 0.5x + 4, 0<x<=100
        ///=============================================================================
        public int lin2log(int val)
        {
            // For an input of 49 this gives 4 + 24.5 + 1187.29 = 1215.79, which rounds to 1216.
            return (int)Math.Round(4.0f + 0.5 * val + 0.4945 * val * val);
        }

        // Offset of the parabola's vertex, 0.5 / (2 * 0.4945)
        private const double vertexOffset = 0.5055611729019212;

        public int log2lin(int val)
        {
            // Solves the quadratic with x = sqrt((y - 4) / 0.4945 + h²) - h, where h is
            // vertexOffset. For y = 1216 the square root is about 49.51, minus h gives about
            // 49.00, which rounds to 49.
            return (int)Math.Round(Math.Sqrt((val - 4) / 0.4945 + Math.Pow(vertexOffset, 2.0)) - vertexOffset);
        }
        #endregion
    }
}
