/*
 * Builds the device status icons for a WinForms ImageList and maps device state to an index in
 * that list. On first access to List or IconHelper, InitList loads each base icon from embedded
 * resources. Single-state icons get one plain image. For every other icon, InitList enumerates
 * every combination of status, flag set and firmware-update state, resolves each into colors and
 * an optional left overlay, and draws one 26-pixel-wide bitmap into a Helper that maps IconKey to
 * ImageList index. GetDeviceInfo turns a device into the status, flags and firmware state that
 * MapIndex uses to look up that index. GetIconClass caches a space-separated name string per icon
 * ID.
 */
using DevComponents.DotNetBar;
using Narbware;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;
using Image = System.Drawing.Image            ;
using Device = Britetec.VidosLite.ConfigManager.Resources.Devices.Device;
using Britetec.VidosLite.ConfigManager.Resources.Controls;

namespace Britetec.VidosLite.ConfigManager.Resources.Controls {
    public class IconList {
        #region Icon Constants
        /// <summary>
        /// Suffixes are appended to an enum name to form the embedded resource name, for example
        /// "Folder" + "_17x16.png". Each suffix is paired with the Size below, which gives the
        /// height of generated bitmaps and the size of the blank fallback image.
        /// </summary>
        private static string _17x16 = "_17x16.png";
        private static string _8x16 = "_8x16.png";
        private static string _10x16 = "_10x16.png";
        private static Size _17x16Size = new Size(17, 16);
        private static Size _8x16Size = new Size(8, 16);
        private static Size _10x16Size = new Size(10, 16);
        #endregion

        #region Icon Style Colors
        /// <summary>
        /// Blue is also the source color that ChangeColor replaces in the base artwork. Only pixels
        /// whose RGB exactly equals it are recolored, so a base icon drawn in any other color keeps
        /// that color under every style.
        /// </summary>
        private static Color Blue = Color.FromArgb(0, 59, 106);
        private static Color Red = Color.FromArgb(226, 0, 21);
        public static Color Gray = Color.FromArgb(165, 166, 167);
        public static Color Orange = Color.FromArgb(255, 191, 0);
        public static Color Green = Color.FromArgb(77, 154, 38);
        #endregion

        #region Icon Cache

        /// <summary>
        /// Holds generated bitmaps keyed by the resolved drawing values rather than by state.
        /// Different state combinations that resolve to the same colors, overlay and firmware icon
        /// therefore get the same Bitmap instance back. Entries are never removed.
        /// </summary>
        private static Dictionary<IconCacheKey, Bitmap> s_cache = new Dictionary<IconCacheKey, Bitmap>();
        /// <summary>
        /// Static initializers run in textual order, so this call can rely on _10x16 and
        /// _10x16Size, which are declared above it, already being set.
        /// </summary>
        private static Dictionary<FirmwareUpdateStatus, IconInfo> s_firmwareUpdateIcons = LoadFirmwareUpdateIcons();

        /// <summary>
        /// Creates one IconInfo per FirmwareUpdateStatus except None, loading the image
        /// immediately. For example, UpdateAvailable becomes the resource
        /// "FirmwareUpdate_UpdateAvailable_10x16.png". Because None has no entry, CreateIcon's
        /// lookup fails for it and falls through to drawing the left overlay instead.
        /// </summary>
        private static Dictionary<FirmwareUpdateStatus, IconInfo> LoadFirmwareUpdateIcons() {
            var Icons = new Dictionary<FirmwareUpdateStatus, IconInfo>();
            var values = Enum.GetValues(typeof(FirmwareUpdateStatus)).Cast<FirmwareUpdateStatus>().ToList();
            values.Remove(FirmwareUpdateStatus.None);
            foreach(var item in values) {
                var name = Enum.GetName(typeof(FirmwareUpdateStatus), item);
                var resource = "FirmwareUpdate_" + name + _10x16;
                var iconInfo = new IconInfo(Device.IconIndexSet.None, resource, _10x16Size, name);
                Icons.Add(item, iconInfo);
            }
            return Icons;
        }

        /// <summary>
        /// A value-equality key describing one generated bitmap: left overlay, right base icon,
        /// firmware icon and the two resolved colors. The enums are stored as bytes.
        /// </summary>
        private class IconCacheKey {
            byte fwUpdateIcon;
            byte iconLeft;
            byte iconRight;
            Color colorLeft = Color.Transparent;
            Color colorRight = Color.Transparent;

            public IconCacheKey(Device.IconIndexSet il, Device.IconIndexSet ir, FirmwareUpdateStatus fwUpdate, Color cl, Color cr) {
                colorRight = cr;
                colorLeft = cl;
                iconRight = (byte)ir;
                iconLeft = (byte)il;
                fwUpdateIcon = (byte)fwUpdate;
            }

            public IconCacheKey(Device.IconIndexSet i, Color c) {
                colorRight = c;
                colorLeft = Color.FromArgb(255, 255, 255, 255);
                iconRight = (byte)i;
                iconLeft = 255;
            }

            private static Dictionary<Color, byte> s_colors = new Dictionary<Color, byte>();

            /// <summary>
            /// Color equality compares the name and known-color state as well as the ARGB value.
            /// GetHashCode only uses ToArgb, so equal keys still hash equally and the hash/equality
            /// contract holds.
            /// </summary>
            public override bool Equals(object obj) {
                IconCacheKey other = obj as IconCacheKey;
                if(other == null)
                    return false;
                return other.iconLeft == this.iconLeft &&
                    other.iconRight == this.iconRight &&
                    other.colorLeft == this.colorLeft &&
                    other.colorRight == this.colorRight &&
                    other.fwUpdateIcon == this.fwUpdateIcon;
            }

            public override int GetHashCode() {
                // The multiply-add by 31 is unchecked, so overflow wraps instead of throwing when
                // the project is built with overflow checking.
                unchecked {
                    int hashcode = 17;
                    hashcode = (hashcode * 31) + fwUpdateIcon;
                    hashcode = (hashcode * 31) + iconLeft;
                    hashcode = (hashcode * 31) + iconRight;
                    hashcode = (hashcode * 31) + colorLeft.ToArgb();
                    hashcode = (hashcode * 31) + colorRight.ToArgb();
                    return hashcode;
                }
            }
        }
        #endregion

        #region Base Icons
        /// <summary>
        /// Lazily filled by BaseIcons; stays null until the first read of that property.
        /// </summary>
        static Dictionary<Device.IconIndexSet, IconInfo> m_baseIcons;

        /// <summary>
        /// Icons in this set get a single unstyled image registered under Online/None/None, and
        /// MapIndex redirects every lookup for them to that key whatever status or flags are
        /// passed.
        /// </summary>
        private static Device.IconIndexSet[] singleStateIcons = new Device.IconIndexSet[] {
                Device.IconIndexSet.Target,
                Device.IconIndexSet.Lun,
                Device.IconIndexSet.Folder,
                Device.IconIndexSet.Pool,
                Device.IconIndexSet.Site,
                Device.IconIndexSet.Locked,
                Device.IconIndexSet.Error
            };

        /// <summary>
        /// Builds an IconInfo for every IconIndexSet value on first read, loading each image at
        /// that point. Locked and Error use the 8x16 suffix and all others use 17x16, so Locked
        /// maps to "Locked_8x16.png".
        /// </summary>
        internal static Dictionary<Device.IconIndexSet, IconInfo> BaseIcons {
            get {
                if(m_baseIcons == null) {
                    m_baseIcons = new Dictionary<Device.IconIndexSet, IconInfo>();
                    var enumType = typeof(Device.IconIndexSet);
                    var values = Enum.GetValues(enumType).Cast<Device.IconIndexSet>().ToArray();
                    foreach(var value in values) {
                        Size size;
                        string sizeString;
                        GetSize(value, out size, out sizeString);
                        var enumName = Enum.GetName(enumType, value);
                        var name = enumName + sizeString;
                        m_baseIcons.Add(value, new IconInfo(value, name, size, enumName));
                    }
                }
                return m_baseIcons;
            }
        }
        #endregion

        #region Style Info and Object
        /// <summary>
        /// A style is the visual contribution of one status or one flag. CreateIcon merges styles
        /// in order, and any non-transparent color or a LeftIcon other than None overrides the
        /// values of earlier styles. The two-color constructor leaves LeftIcon at the enum's
        /// default value.
        /// </summary>
        class Style {
            public Device.IconIndexSet LeftIcon;
            public Color LeftColor = Color.Transparent;
            public Color RightColor = Color.Transparent;

            public Style(Device.IconIndexSet rightIcon, Color leftColor, Color rightColor) {
                LeftColor = leftColor;
                RightColor = rightColor;
                LeftIcon = rightIcon;
            }

            public Style(Color leftColor, Color rightColor) {
                LeftColor = leftColor;
                RightColor = rightColor;
            }
        }

        /// <summary>
        /// The status style is added first, so it sets the base colors that flag styles may then
        /// override.
        /// </summary>
        static Dictionary<CM_DeviceStatusIcon, Style> StylesByType = new Dictionary<CM_DeviceStatusIcon, Style>() {
                {CM_DeviceStatusIcon.Online, new Style(Blue, Blue)},
                {CM_DeviceStatusIcon.Offline, new Style(Gray, Gray)}
            };

        /// <summary>
        /// Flag styles are applied in AllFlags order after the status style. For example, Online
        /// plus Locked gives a Locked overlay in Red on the left, while the right icon stays Blue
        /// because Locked's right color is Transparent. FirmwareUpdate turns only the right icon
        /// Gray.
        /// </summary>
        static Dictionary<DeviceStatusFlag, Style> StylesByFlag = new Dictionary<DeviceStatusFlag, Style>() {
                {DeviceStatusFlag.Locked, new Style(Device.IconIndexSet.Locked, Red, Color.Transparent)},
                {DeviceStatusFlag.Secure, new Style(Orange, Orange)},
                {DeviceStatusFlag.Trusted, new Style(Green, Green)},
                {DeviceStatusFlag.Error, new Style(Device.IconIndexSet.Error, Red, Color.Transparent)},
                {DeviceStatusFlag.Warn, new Style(Device.IconIndexSet.Error, Orange, Color.Transparent)},
                {DeviceStatusFlag.FirmwareUpdate, new Style(Color.Transparent, Gray) },
            };

        #endregion

        #region Image List
        /// <summary>
        /// Shared by List and IconHelper; the first read of either builds all icons, which loads
        /// every resource and draws every combination.
        /// </summary>
        static IconList.Helper s_iconHelper = null;

        public static ImageList List {
            get {
                if(s_iconHelper == null) {
                    s_iconHelper = IconHelper;
                }
                return s_iconHelper.ImageList;
            }
        }

        public static IconList.Helper IconHelper {
            get {
                if(s_iconHelper == null) {
                    // 26 is the ImageList width. CreateIcon right-aligns the left overlay to x=10
                    // and the base icon to x=26, so a 17-wide icon starts at x=9.
                    s_iconHelper = InitList(26);
                }
                return s_iconHelper;
            }
        }
        #endregion

        #region Statuses and Device Info
        /// <summary>
        /// Includes None. InitList tests flags with "!= 0", so a zero None never matches there. The
        /// other CreateIcon overload tests with "== flag", so a zero None always matches, but it
        /// adds nothing because StylesByFlag has no None entry.
        /// </summary>
        private static DeviceStatusFlag[] AllFlags = Enum.GetValues(typeof(DeviceStatusFlag)).Cast<DeviceStatusFlag>().ToArray();

        /// <summary>
        /// One state combination to draw: status, a set of flags and a firmware-update state.
        /// Equals and GetHashCode compare all three fields.
        /// </summary>
        private class StatusFlag {
            public CM_DeviceStatusIcon Status;
            public DeviceStatusFlag Flags;
            public FirmwareUpdateStatus FirmwareUpdate;

            public StatusFlag(CM_DeviceStatusIcon status, DeviceStatusFlag flags, FirmwareUpdateStatus firmwareUpdateStatus) {
                this.Status = status;
                this.Flags = flags;
                this.FirmwareUpdate = firmwareUpdateStatus;
            }

            public override bool Equals(object obj) {
                StatusFlag other = obj as StatusFlag;
                if(other == null)
                    return false;
                return other.Status == this.Status && other.Flags == this.Flags && other.FirmwareUpdate == this.FirmwareUpdate;
            }

            public override int GetHashCode() {
                int hashcode = 17;
                hashcode = (hashcode * 31) + (int)Status;
                hashcode = (hashcode * 31) + (int)Flags;
                hashcode = (hashcode * 31) + (int)FirmwareUpdate;
                return hashcode;
            }

            /// <summary>
            /// Joins the status name, each flag for which HasFlag is true and the firmware state
            /// (unless None) with underscores. HasFlag is true for a zero-valued member, so such a
            /// member is listed as well.
            /// </summary>
            public override string ToString() {
                StringBuilder info = new StringBuilder();
                info.Append(Enum.GetName(typeof(CM_DeviceStatusIcon), Status));
                foreach(DeviceStatusFlag item in Enum.GetValues(typeof(DeviceStatusFlag))) {
                    if(Flags.HasFlag(item)) {
                        info.Append("_");
                        info.Append(Enum.GetName(typeof(DeviceStatusFlag), item));
                    }
                }
                if(FirmwareUpdate != FirmwareUpdateStatus.None) {
                    info.Append("_");
                    info.Append(Enum.GetName(typeof(FirmwareUpdateStatus), FirmwareUpdate));
                }
                return info.ToString();
            }
        }


        /// <summary>
        /// Enumerates every non-empty subset of the flags other than None by collecting
        /// combinations of size 1 through n, then adds the empty set for each status and firmware
        /// state. With three flags that is 3+3+1 subsets plus the empty one, which gives 8. The
        /// total is statuses × firmware states × 2^n. Passing false limits the firmware states to
        /// None.
        /// </summary>
        private static List<StatusFlag> GetStates(bool withFirmwareUpdate) {
            List<StatusFlag> statusFlag = new List<StatusFlag>();
            var flags = AllFlags.Where(f => f != DeviceStatusFlag.None).ToArray();

            var allCombos = new List<DeviceStatusFlag[]>();
            for(int i = 1; i <= flags.Length; i++)
                allCombos.AddRange(GetCombinations(flags, flags.Length, i));

            var allIconTypes = Enum.GetValues(typeof(CM_DeviceStatusIcon)).Cast<CM_DeviceStatusIcon>().ToArray();
            var allFirmwareUpdateStates = withFirmwareUpdate ? Enum.GetValues(typeof(FirmwareUpdateStatus)).Cast<FirmwareUpdateStatus>().ToArray() : new FirmwareUpdateStatus[] { FirmwareUpdateStatus.None };
            foreach(var iconType in allIconTypes) {
                foreach(var fwStatus in allFirmwareUpdateStates) {
                    statusFlag.Add(new StatusFlag(iconType, DeviceStatusFlag.None, fwStatus));

                    foreach(var item in allCombos) {
                        var statusFlags = DeviceStatusFlag.None;
                        foreach(var flag in item) {
                            statusFlags |= flag;
                        }

                        statusFlag.Add(new StatusFlag(iconType, statusFlags, fwStatus));
                    }
                }
            }
            return statusFlag;
        }

        /// <summary>
        /// Returns false only for a null device, leaving the defaults Online, None and None. Every
        /// other path returns true.
        /// </summary>
        public static bool GetDeviceInfo(IDevice device, out CM_DeviceStatusIcon icon, out DeviceStatusFlag flag, out FirmwareUpdateStatus firmwareUpdateStatus) {
            flag = DeviceStatusFlag.None;
            icon = CM_DeviceStatusIcon.Online;
            firmwareUpdateStatus = FirmwareUpdateStatus.None;
            if(device == null)
                return false;

            DeviceStatus status = device.Status;
            Device d = device as Device;
            // A duplicate-address error is handled before the switch below, so such a device is
            // drawn as Unreachable and also skips the security flags.
            if(d != null && d.HasErrorMessage(Device.MessageType.ErrorDuplicateAddress)) {
                status = DeviceStatus.Unreachable;
            }


            // Statuses not listed keep the default Online icon. An unreachable device is shown
            // Offline only while ZombieTTL is positive; otherwise it is shown as Online.
            switch(status) {
                case DeviceStatus.Authenticated:
                    icon = CM_DeviceStatusIcon.Online;
                    break;
                case DeviceStatus.Online:
                    icon = CM_DeviceStatusIcon.Online;
                    flag |= DeviceStatusFlag.Locked;
                    break;
                case DeviceStatus.Unreachable:
                    if(device.ZombieTTL > 0) {
                        icon = CM_DeviceStatusIcon.Offline;
                    } else {
                        icon = CM_DeviceStatusIcon.Online;
                    }
                    break;
            }

            if(!String.IsNullOrEmpty(device.Error)) {
                flag |= DeviceStatusFlag.Error;
            }

            if(device.Locked) {
                flag |= DeviceStatusFlag.Locked;
            }

            // These comparisons use the enum's numeric order, so every state from Queued up to but
            // not including Done counts as an update in progress.
            if(device.FirmwareUpdate.State >= FirmwareUpdateState.Queued && device.FirmwareUpdate.State < FirmwareUpdateState.Done) {
                flag |= DeviceStatusFlag.FirmwareUpdate;
            } else if(device.FirmwareUpdateAvailable != null) {
                firmwareUpdateStatus = FirmwareUpdateStatus.UpdateAvailable;
            }

            // This switch overwrites the firmware status chosen above for every state it lists.
            // UpdateAvailable therefore survives only when the update state is none of these.
            switch(device.FirmwareUpdate.State) {
                case FirmwareUpdateState.Queued:
                    firmwareUpdateStatus = FirmwareUpdateStatus.Queued;
                    break;
                case FirmwareUpdateState.Running:
                case FirmwareUpdateState.Booting:
                    firmwareUpdateStatus = FirmwareUpdateStatus.Running;
                    break;
                case FirmwareUpdateState.Available:
                case FirmwareUpdateState.Done:
                    firmwareUpdateStatus = FirmwareUpdateStatus.Completed;
                    break;
                case FirmwareUpdateState.Error:
                case FirmwareUpdateState.Aborted:
                    firmwareUpdateStatus = FirmwareUpdateStatus.Failed;
                    break;
            }


            // A missing server certificate is applied after the icon switch, so it does not change
            // the icon. It only makes the early return below skip the security flags.
            if(device.IsCBSDevice) {
                if(device.TLS == null || device.TLS.ServerCertificate == null || device.TLS.ServerCertificate.Count() == 0) {
                    status = DeviceStatus.Unreachable;
                }
            }

            // Unreachable devices return here without trust or encryption flags.
            if(status == DeviceStatus.Unreachable) {
                return true;
            }


            if(device.TrustLevel != CMSecurity.TrustLevel.NoCertificate && device.TrustLevel != CMSecurity.TrustLevel.Untrusted) {
                flag |= DeviceStatusFlag.Secure;
            }

            if(device.TrustLevel == CMSecurity.TrustLevel.Trusted) {
                flag |= DeviceStatusFlag.Trusted;
            }

            // The global encryption policy flags any device that is not Trusted: Preferred adds
            // Warn and Required adds Error. Other policy values add nothing.
            switch(CMSecurity.EncryptConnection) {
                case CMSecurity.EncryptionEn.Preferred:
                    if(device.TrustLevel != CMSecurity.TrustLevel.Trusted) {
                        flag |= DeviceStatusFlag.Warn;
                    }
                    break;
                case CMSecurity.EncryptionEn.Required:
                    if(device.TrustLevel != CMSecurity.TrustLevel.Trusted) {
                        flag |= DeviceStatusFlag.Error;
                    }
                    break;
            }

            if(CMSecurity.EncryptionPassed(device) == CMSecurity.ConnectionReqStatus.Warning) {
                flag |= DeviceStatusFlag.Warn;
            }

            if(CMSecurity.EncryptionPassed(device) == CMSecurity.ConnectionReqStatus.Failed) {
                flag |= DeviceStatusFlag.Error;
            }

            if(device.Warning != null) {
                flag |= DeviceStatusFlag.Warn;
            }

            return true;
        }
        #endregion

        #region Size Info
        /// <summary>
        /// Only Locked and Error are 8x16; every other set is 17x16. The result is always true.
        /// </summary>
        private static bool GetSize(Device.IconIndexSet set, out Size size, out string sizeString) {
            size = _17x16Size;
            sizeString = _17x16;
            if(set == Device.IconIndexSet.Locked ||
                set == Device.IconIndexSet.Error) {
                size = _8x16Size;
                sizeString = _8x16;
            }
            return true;
        }
        #endregion

        #region Combinations
        /// <summary>
        /// Returns all itemCount-element combinations of the first setLength inputs, in index
        /// order. For example, [A,B,C] with itemCount 2 yields AB, AC and BC.
        /// </summary>
        private static List<T[]> GetCombinations<T>(T[] inputData, int setLength, int itemCount) {
            var resultCollection = new List<T[]>();
            T[] temp = new T[itemCount];
            GenCombinations(resultCollection, inputData, temp, 0, setLength - 1, 0, itemCount);
            return resultCollection;
        }

        /// <summary>
        /// Fills temp one position per recursion level. Temp is reused across branches, so each
        /// finished combination is copied before it is stored. The loop condition stops once fewer
        /// than itemCount - index elements remain. With end=2, itemCount=2 and index=0, i takes
        /// only 0 and 1.
        /// </summary>
        private static void GenCombinations<T>(List<T[]> combinations, T[] inputArray, T[] temp, int start, int end, int index, int itemCount) {
            if(index == itemCount) {
                var incoming = new T[temp.Length];
                temp.CopyTo(incoming, 0);
                combinations.Add(incoming);
            } else {
                for(int i = start; i <= end && end - i + 1 >= itemCount - index; i++) {
                    temp[index] = inputArray[i];
                    GenCombinations(combinations, inputArray, temp, i + 1, end, index + 1, itemCount);
                }
            }
        }
        #endregion

        #region Image Helpers
        /// <summary>
        /// Single-state icons are drawn once with no styles, so they get no recoloring and no
        /// overlay. Every other base icon is drawn for each state from GetStates(true) and
        /// registered under its full IconKey.
        /// </summary>
        public static Helper InitList(int width) {
            var helper = new Helper(width);
            var status = GetStates(true);
            foreach(var iconInfo in BaseIcons) {
                if(singleStateIcons.Contains(iconInfo.Key)) {
                    var icon = CreateIcon(helper, iconInfo.Value, Enumerable.Empty<Style>(), FirmwareUpdateStatus.None);
                    if(icon != null) {
                        var iconKey = new IconKey(iconInfo.Key, CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, FirmwareUpdateStatus.None);
                        helper.Add(iconKey, icon);
                    }
                    continue;
                }

                foreach(var info in status) {
                    List<Style> styles = new List<Style>();
                    Style style = null;
                    if(StylesByType.TryGetValue(info.Status, out style) && style != null) {
                        styles.Add(style);
                    }
                    foreach(var flag in AllFlags) {
                        if((info.Flags & flag) != 0) {
                            Style flagStyle = null;
                            if(StylesByFlag.TryGetValue(flag, out flagStyle) && flagStyle != null) {
                                styles.Add(flagStyle);
                            }
                        }
                    }

                    // An exception while drawing or adding one state is swallowed, so that state
                    // simply has no index and MapIndex returns -1 for it.
                    try {
                        var image = CreateIcon(helper, iconInfo.Value, styles, info.FirmwareUpdate);
                        if(image != null) {
                            helper.Add(new IconKey(iconInfo.Key, info.Status, info.Flags, info.FirmwareUpdate), image);
                        }
                    } catch { }
                }
            }
            return helper;
        }

        /// <summary>
        /// Builds and registers one icon on demand using the same style resolution as InitList.
        /// Index stays -1 if the set has no IconInfo, if drawing returns null or if anything
        /// throws. IconIndexes.Add throws for an already registered key, and that exception is
        /// swallowed here, so the caller then gets the image with index -1.
        /// </summary>
        private static Image CreateIcon(Helper helper, Device.IconIndexSet set, CM_DeviceStatusIcon status, DeviceStatusFlag flagInfo, FirmwareUpdateStatus fwStatus, out int index) {
            Image icon = null;
            index = -1;

            List<Style> styles = new List<Style>();
            Style style = null;
            if(StylesByType.TryGetValue(status, out style) && style != null) {
                styles.Add(style);
            }
            foreach(var flag in AllFlags) {
                if((flagInfo & flag) == flag) {
                    Style flagStyle = null;
                    if(StylesByFlag.TryGetValue(flag, out flagStyle) && flagStyle != null) {
                        styles.Add(flagStyle);
                    }
                }
            }

            try {
                IconInfo iconInfo = null;
                if(BaseIcons.TryGetValue(set, out iconInfo) && iconInfo != null) {
                    icon = CreateIcon(helper, iconInfo, styles, fwStatus);
                    if(icon != null)
                        index = helper.Add(new IconKey(set, status, flagInfo, fwStatus), icon);
                }
            } catch(Exception) {

            }

            return icon;
        }

        // Generated Images
        private static Image CreateIcon(Helper helper, IconInfo iconInfo, IEnumerable<Style> styles, FirmwareUpdateStatus fwStatus) {
            // Merges the styles into one left icon and two colors, where the last non-transparent
            // value wins. If that resolved combination is already cached, the shared bitmap is
            // returned and nothing is drawn. The bitmap is helper.Width wide and as tall as
            // iconInfo.Size, and the artwork is drawn at its actual image size.
            var width = helper.Width;
            if(iconInfo.Image == null)
                return null;

            var leftIcon = Device.IconIndexSet.None;
            var iconRight = iconInfo.IconSet;
            Color colorLeft = Color.Transparent;
            Color colorRight = Color.Transparent;
            foreach(var style in styles) {
                if(style.LeftIcon != Device.IconIndexSet.None)
                    leftIcon = style.LeftIcon;
                if(style.LeftColor != Color.Transparent)
                    colorLeft = style.LeftColor;
                if(style.RightColor != Color.Transparent)
                    colorRight = style.RightColor;
            }

            Bitmap cachedBitmap = null;
            var cacheKey = new IconCacheKey(leftIcon, iconRight, fwStatus, colorLeft, colorRight);
            if(s_cache.TryGetValue(cacheKey, out cachedBitmap)) {
                return cachedBitmap;
            }

            var image = new Bitmap(width, iconInfo.Size.Height, PixelFormat.Format32bppArgb);
            using(Graphics g = Graphics.FromImage(image)) {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
                g.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;

                int targetX = 0;
                IconInfo fwUpdateIconInfo;
                // A firmware icon exists for every status except None. When it is present it is
                // drawn at x=0 in place of the left overlay, even though the cache key still
                // records the left icon.
                if(s_firmwareUpdateIcons.TryGetValue(fwStatus, out fwUpdateIconInfo)) {
                    Image img = fwUpdateIconInfo.Image;
                    var fwUpdateTargetLocation = new Rectangle(new Point(), img.Size);
                    var fwUpdateSourceLoaction = new Rectangle(new Point(), img.Size);
                    g.DrawImage(img, fwUpdateTargetLocation, fwUpdateSourceLoaction, GraphicsUnit.Pixel);
                    targetX += 10;
                } else {
                    IconInfo leftIconInfo;
                    if(leftIcon != Device.IconIndexSet.None && BaseIcons.TryGetValue(leftIcon, out leftIconInfo) && leftIconInfo != null) {
                        Image img = leftIconInfo.Image;
                        if(colorLeft != Color.Transparent) {
                            // Recoloring produces a new bitmap, which is disposed after drawing.
                            // The original in leftIconInfo is shared by every icon and must stay
                            // intact.
                            img = ChangeColor(img, Blue, colorLeft);
                        }
                        // Right-aligns the overlay to x=10, so the 8-wide Locked or Error image
                        // covers x=2 to x=10.
                        var leftTargetLocation = new Rectangle(new Point(10 - leftIconInfo.Image.Width, 0), img.Size);
                        var leftSourceLocation = new Rectangle(new Point(), img.Size);
                        g.DrawImage(img, leftTargetLocation, leftSourceLocation, GraphicsUnit.Pixel);
                        if(img != leftIconInfo.Image)
                            img.Dispose();
                        targetX += 10;
                    }
                }

                var rightImage = iconInfo.Image;
                if(colorRight != Color.Transparent) {
                    rightImage = ChangeColor(rightImage, Blue, colorRight);
                }
                // Right-aligns the base icon to the bitmap's width: 26 - 17 = 9 for a standard
                // icon.
                var rightTargetLocaton = new Rectangle(new Point(width - rightImage.Size.Width, 0), rightImage.Size);
                var rightSourceLocation = new Rectangle(new Point(), rightImage.Size);
                g.DrawImage(rightImage, rightTargetLocaton, rightSourceLocation, GraphicsUnit.Pixel);
                if(rightImage != iconInfo.Image)
                    rightImage.Dispose();
            }

            // The bitmap is stored before it is returned, so later calls with the same resolved
            // values return this same instance.
            s_cache.Add(cacheKey, image);

            return image;
        }

        /// <summary>
        /// Returns the input itself when it is not 32 bits per pixel. Otherwise it replaces the RGB
        /// of exactly matching pixels and keeps each pixel's alpha.
        /// </summary>
        unsafe private static Bitmap ConvertColor(Bitmap image, Color sourceColor, Color targetColor) {
            // Return early if the input bitmap is not 32 bpp
            int bitsPerPixel = Image.GetPixelFormatSize(image.PixelFormat);
            if(bitsPerPixel != 32)
                return image;

            // Extract RGB values from source and target colors to use in comparison
            var argbSource = (UInt32)(sourceColor.ToArgb() & 0x00ffffff);
            var argbTarget = (UInt32)(targetColor.ToArgb() & 0x00ffffff);

            unsafe {
                Rectangle rect = new Rectangle(0, 0, image.Width, image.Height);
                Bitmap outputImage = null;
                BitmapData inputData = image.LockBits(rect, ImageLockMode.ReadOnly, image.PixelFormat);
                var pixelData = new UInt32[image.Width * image.Height];
                UInt32* pixelDataVoid = (UInt32*)(inputData.Scan0.ToPointer());
                for(int i = 0; i < pixelData.Length; i++) {
                    if((pixelDataVoid[i] & 0x00ffffff) == argbSource) {
                        pixelData[i] = argbTarget | (pixelDataVoid[i] & 0xff000000);
                    } else {
                        pixelData[i] = pixelDataVoid[i];
                    }
                }
                GCHandle pinnedArray = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
                outputImage = new Bitmap(image.Width, image.Height, 4 * image.Width, image.PixelFormat, pinnedArray.AddrOfPinnedObject());
                pinnedArray.Free();
                image.UnlockBits(inputData);

                return outputImage;
            }
        }


        /// <summary>
        /// Returns a new 32bppArgb bitmap that the caller owns. Both bitmaps are locked as
        /// 32bppArgb, so every pixel is one uint and rows are contiguous. An Image that is not a
        /// Bitmap is first copied into a temporary Bitmap, which is disposed at the end. A null
        /// source gives null.
        /// </summary>
        unsafe public static Bitmap ChangeColor(Image src, Color sourceColor, Color targetColor) {
            if(src == null)
                return null;
            var srcBmp = src as Bitmap ?? new Bitmap(src);
            var destBmp = new Bitmap(srcBmp.Width, srcBmp.Height, PixelFormat.Format32bppArgb);

            var rect = new Rectangle(0, 0, srcBmp.Width, srcBmp.Height);
            var bitmapSource = srcBmp.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var bitmapDestination = destBmp.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);

            uint* source = (uint*)(void*)bitmapSource.Scan0;
            uint* destination = (uint*)(void*)bitmapDestination.Scan0;

            uint uintSource = (uint)sourceColor.ToArgb();
            uint uintTarget = (uint)targetColor.ToArgb();
            uint uintSourceOpaque = uintSource & 0x00ffffff;
            uint uintTargetOpaque = uintTarget & 0x00ffffff;

            UInt32 size = (UInt32)srcBmp.Width * (UInt32)srcBmp.Height;
            for(int i = 0; i < size; ++i) {
                uint sourcePixel = *source;
                uint sourcePixelOpaque = sourcePixel & 0x00ffffff;
                // Only an exact RGB match is replaced, and its alpha is kept. With Blue as the
                // source and Red as the target, 0x80003B6A becomes 0x80E20015. Antialiased edge
                // pixels with blended RGB keep their original color.
                if(sourcePixelOpaque == uintSourceOpaque) {
                    *destination = (sourcePixel & 0xff000000) | uintTargetOpaque;
                } else {
                    *destination = sourcePixel;
                }
                ++source;
                ++destination;
            }

            srcBmp.UnlockBits(bitmapSource);
            destBmp.UnlockBits(bitmapDestination);

            if(src != srcBmp) {
                srcBmp.Dispose();
            }

            return destBmp;
        }
        #endregion

        #region Image Mapper
        /// <summary>
        /// Reading IconHelper here triggers the full build on the first call. The result is -1 when
        /// the key was never registered, including states whose drawing threw.
        /// </summary>
        public static int MapIndex(CM_DeviceStatusIcon status, DeviceStatusFlag flag, Device.IconIndexSet set, FirmwareUpdateStatus firmwareStatus = FirmwareUpdateStatus.None) {
            var helper = IconHelper;
            var key = new IconKey(set, status, flag, firmwareStatus);
            if(singleStateIcons.Contains(set)) {
                key = new IconKey(set, CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, FirmwareUpdateStatus.None);
            }
            int resultValue = -1;
            if(helper.IconIndexes.TryGetValue(key, out resultValue))
                return resultValue;
            return -1;
        }
        #endregion

        #region Icon Info Objects
        /// <summary>
        /// Holds one piece of source artwork and its resource name. The image is loaded in the
        /// constructor, so the stream or fallback is fixed from then on.
        /// </summary>
        internal class IconInfo {
            private static Assembly ra = Assembly.GetAssembly(typeof(IconList));
            private static string prefix = "Britetec.VidosLite.ConfigManager.VDN_Files.Appearance.Icons.";

            public IconInfo(Device.IconIndexSet set, String name, Size size, String enumName) {
                IconSet = set;
                Name = name;
                EnumName = enumName;
                Size = size;
                LoadImage();
            }

            public String Name;
            public String EnumName;
            public Size Size;
            public Image Image;
            public Device.IconIndexSet IconSet;

            private void LoadImage() {

                // The stream is left open, which Image.FromStream needs for the lifetime of the
                // image.
                Stream p = ra.GetManifestResourceStream(prefix + Name);
                if(p != null) {
                    Image = Image.FromStream(p);
                    return;
                }

                // When the resource is absent, a fully transparent bitmap of the declared Size is
                // used instead, so drawing still works but shows nothing.
                Image = new Bitmap(Size.Width, Size.Height, PixelFormat.Format32bppArgb);
                var bmp = Image as Bitmap;
                var transparentColor = Color.Transparent;
                for(int x = 0; x < Image.Width; x++) {
                    for(int y = 0; y < Image.Height; y++) {
                        bmp.SetPixel(x, y, transparentColor);
                    }
                }
            }
        }
        #endregion

        #region Image List Helper
        /// <summary>
        /// Pairs an ImageList with the map from IconKey to that list's index. Images are added only
        /// through Add, so the recorded indexes stay in line with the list.
        /// </summary>
        public class Helper {
            public ImageList ImageList { get; set; }
            public int Width { get; set; }
            public Dictionary<IconKey, int> IconIndexes { get; set; } = new Dictionary<IconKey, int>();

            public Helper(int width) {
                this.Width = width;
                ImageList = new ImageList();
                ImageList.ImageSize = new Size(width, 16);
                ImageList.ColorDepth = ColorDepth.Depth32Bit;
                ImageList.TransparentColor = Color.Transparent;
            }

            /// <summary>
            /// The index is taken as the image count before the add, which matches the new image
            /// only if AddFromImage appends exactly one image. IconIndexes.Add throws if the key is
            /// already present.
            /// </summary>
            public int Add(IconKey key, Image icon) {
                var index = ImageList.Images.Count;

                Narbware.Imagelist.AddFromImage(icon, ImageList, -1, -1);

                IconIndexes.Add(key, index);
                return index;
            }
        }

        /// <summary>
        /// A value-equality key for ImageList lookups. All four enums must match for two keys to be
        /// equal.
        /// </summary>
        public class IconKey {
            Device.IconIndexSet IconSet;
            CM_DeviceStatusIcon Status;
            DeviceStatusFlag Flag;
            FirmwareUpdateStatus FirmwareUpdate;

            public IconKey(Device.IconIndexSet set, CM_DeviceStatusIcon status, DeviceStatusFlag flag, FirmwareUpdateStatus fw) {
                IconSet = set;
                Status = status;
                Flag = flag;
                FirmwareUpdate = fw;
            }

            public override bool Equals(object obj) {
                IconKey other = obj as IconKey;
                if(other == null)
                    return false;
                return other.IconSet == this.IconSet &&
                    other.Status == this.Status &&
                    other.Flag == this.Flag &&
                    other.FirmwareUpdate == this.FirmwareUpdate;
            }

            public override int GetHashCode() {
                unchecked {
                    int hashcode = 17;
                    hashcode = (hashcode * 31) + (int)IconSet;
                    hashcode = (hashcode * 31) + (int)Status;
                    hashcode = (hashcode * 31) + (int)Flag;
                    hashcode = (hashcode * 31) + (int)FirmwareUpdate;
                    return hashcode;
                }
            }
        }
        #endregion

        #region Icon Class Names
        /// <summary>
        /// Maps device.IconID to its name string, guarded by locking this dictionary. The first
        /// name computed for an ID is returned for every later call with that ID, even after the
        /// device's state changes.
        /// </summary>
        static Dictionary<int, string> s_classNames = new Dictionary<int, string>();

        /// <summary>
        /// Builds "&lt;base icon&gt; &lt;status&gt; &lt;flags...&gt;", for example "Folder Online
        /// Locked". The firmware status is not included, and a device whose IconSet has no IconInfo
        /// gets no base-icon part.
        /// </summary>
        public static string GetIconClass(IDevice device) {
            String className = null;
            lock(s_classNames) {
                if(s_classNames.TryGetValue(device.IconID, out className) && className != null)
                    return className;
                var info = new StringBuilder();
                CM_DeviceStatusIcon icon = CM_DeviceStatusIcon.Online;
                DeviceStatusFlag flag = DeviceStatusFlag.None;
                FirmwareUpdateStatus fwStatus = FirmwareUpdateStatus.None;
                GetDeviceInfo(device, out icon, out flag, out fwStatus);

                IconInfo iconInfo = null;
                if(BaseIcons.TryGetValue(device.IconSet, out iconInfo) && iconInfo != null) {
                    info.Append(iconInfo.EnumName);
                }

                if(info.Length > 0)
                    info.Append(" ");
                info.Append(Enum.GetName(typeof(CM_DeviceStatusIcon), icon));

                if(flag != DeviceStatusFlag.None) {
                    // Lists each non-None flag contained in the set, in enum order, with each name
                    // separated by a space.
                    foreach(DeviceStatusFlag item in Enum.GetValues(typeof(DeviceStatusFlag)).Cast<DeviceStatusFlag>().Where(x => x != DeviceStatusFlag.None)) {
                        if((item & flag) == item) {
                            if(info.Length > 0)
                                info.Append(" ");
                            info.Append(Enum.GetName(typeof(DeviceStatusFlag), item));
                        }
                    }
                }
                className = info.ToString();
                s_classNames.Add(device.IconID, className);
            }

            return className;

        }
        #endregion

        #region Index Getter
        /// <summary>
        /// Folder, Pool and Site are single-state icons, so these getters return the one plain
        /// image regardless of status.
        /// </summary>
        public static int getFolderIndex() {
            return MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Folder);
        }

        public static int getPoolIcon() {
            return MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Pool);
        }

        public static int getSiteIcon() {
            return MapIndex(CM_DeviceStatusIcon.Online, DeviceStatusFlag.None, Device.IconIndexSet.Site);
        }
        #endregion
    }
}
