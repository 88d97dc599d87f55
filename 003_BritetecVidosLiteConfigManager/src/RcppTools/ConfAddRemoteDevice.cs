/*
 * Describes a remote device entry: its MAC, line count, coders per line, port forwarder pairs,
 * URL, password and device name. The entry converts to and from a byte block with a fixed header
 * followed by length-prefixed strings. The HTTP and HTTPS port properties are views onto the first
 * and second forwarder pairs. ConfAddRemoteDeviceCollection keeps entries keyed by index and sets
 * each added entry's Index to its key.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools  
{
    public class ConfAddRemoteDevice
    {
        #region Fields

        public ushort Index = 0;
        public string MAC = "";
        public ushort LineCnt = 0;
        public ushort MaxCoderPerLine = 0;
        public List<GenericContainer2<ushort, ushort>> Forwarders = new List<GenericContainer2<ushort, ushort>>();

        /// <summary>
        /// Forwarder 0 holds the HTTP ports: Value1 is the remote port and Value2 the forwarder
        /// port. With no forwarders, the getter returns 0 and the setter does nothing.
        /// </summary>
        public ushort HttpRemotePort
        {
            get 
            {
                if (this.Forwarders.Count > 0)
                    return this.Forwarders[0].Value1;
                else
                    return 0;
            }
            set 
            {
                if (this.Forwarders.Count > 0)
                    this.Forwarders[0].Value1 = value; 
            }
        }
        public ushort HttpForwarderPort
        {
            get
            {
                if (this.Forwarders.Count > 0)
                    return this.Forwarders[0].Value2;
                else
                    return 0;
            }
            set 
            {
                if (this.Forwarders.Count > 0)
                    this.Forwarders[0].Value2 = value;
            }
        }
        /// <summary>
        /// Forwarder 1 holds the HTTPS ports, so these properties need at least two forwarders
        /// before they take effect.
        /// </summary>
        public ushort HttpsRemotePort 
        {
            get
            {
                if (this.Forwarders.Count > 1)
                    return this.Forwarders[1].Value1;
                else
                    return 0;
            }
            set 
            {
                if (this.Forwarders.Count > 1)
                    this.Forwarders[1].Value1 = value;
            }
        }
        public ushort HttpsForwarderPort 
        {
            get
            {
                if (this.Forwarders.Count > 1)
                    return this.Forwarders[1].Value2;
                else
                    return 0;
            }
            set 
            {
                if (this.Forwarders.Count > 1)
                    this.Forwarders[1].Value2 = value;
            }
        }
        public string URL = "";
        public SecureString Password = new SecureString();
        public string DeviceName = "";
        #endregion

        #region Methods

        public ConfAddRemoteDevice(ushort index)
        {
            this.Index = index;
        }
        public ConfAddRemoteDevice(bool initForwarders)
        {
            // Creates two forwarder pairs filled with zeros, so all four port setters have a pair
            // to write to.
            for (int i = 0; i < 2; ++i)
            {
                GenericContainer2<ushort, ushort> fw = new GenericContainer2<ushort, ushort>();
                fw.Value1 = 0;
                fw.Value2 = 0;
                this.Forwarders.Add(fw);
            }
        }
        public ConfAddRemoteDevice(byte[] arr)
        {
            // Index stays 0 here. The collection's Add assigns it later.
            Set(arr);
        }

        public byte[] GetByteArr()
        {
            // The size is 44 plus 8 bytes for forwarders plus each string and its 2-byte length.
            // For example, URL "abc", a 4-character password and no name give 44+8+5+6+2 = 65
            // bytes.
            int lenForwarders = 8;
            int lenURL = 2 + this.URL.Length;
            int lenPassword = 2 + this.Password.Length;
            int lenDeviceName = 2 + this.DeviceName.Length;
            byte[] ret = new byte[44 + lenForwarders + lenURL + lenPassword + lenDeviceName];
            // The MAC is expected as six dash-separated hex pairs, such as "0A-0B-0C-0D-0E-0F".
            // Any other shape leaves bytes 0-5 zero, and a pair that is not valid hex makes
            // Convert.ToByte throw.
            string[] macArr = this.MAC.Split("-".ToCharArray());
            int i;
            if (macArr != null && macArr.Length == 6)
            {
                for (int x = 0; x < 6; x++)
                {
                    ret[x] = Convert.ToByte(macArr[x], 16);
                }
            }
            // Bytes 6 and 7 are skipped and stay zero. The header fields start at offset 8.
            i = 8;
            ConvertArray.FromUInt16(ref ret, i, this.LineCnt);
            i += 2;
            ConvertArray.FromUInt16(ref ret, i, this.MaxCoderPerLine);
            i += 2;
            ConvertArray.FromUInt32(ref ret, i, (uint)this.Forwarders.Count);
            i += 4;
            foreach (GenericContainer2<ushort, ushort> gc in this.Forwarders)
            {
                ConvertArray.FromUInt16(ref ret, i, gc.Value1);
                i += 2;
                ConvertArray.FromUInt16(ref ret, i, gc.Value2);
                i += 2;
            }
            // Each string is written as a 16-bit character count followed by its characters. An
            // empty string writes only the zero count.
            ConvertArray.FromUInt16(ref ret, i, (ushort)this.URL.Length);
            i += 2;
            if (this.URL.Length > 0)
            {
                ConvertArray.FromString(ref ret, i, this.URL.Length, this.URL);
                i += this.URL.Length;
            }
            ConvertArray.FromUInt16(ref ret, i, (ushort)this.Password.Length);
            i += 2;
            if (this.Password.Length > 0)
            {
                // The password is copied out of the SecureString by SecureStringTools rather than
                // through a string built here.
                SecureStringTools.FillASCIArray(this.Password, ref ret, i, this.Password.Length);
                i += this.Password.Length;
            }
            ConvertArray.FromUInt16(ref ret, i, (ushort)this.DeviceName.Length);
            i += 2;
            if (this.DeviceName.Length > 0)
            {
                ConvertArray.FromString(ref ret, i, this.DeviceName.Length, this.DeviceName);
            }
            return ret;
        }

        public void Set(byte[] arr)
        {
            // Arrays shorter than 22 bytes are ignored, and all fields keep their values.
            if (arr == null || arr.Length < 22)
                return;

            // Formats bytes 0-5 as upper-case hex joined by dashes. The text is appended to MAC,
            // and forwarders are appended too, so Set expects a fresh object or one that has gone
            // through Clear.
            for (int i = 0; i < 6; i++)
            {
                if (i > 0)
                    this.MAC += "-";
                this.MAC += string.Format("{0:X2}", arr[i]);
            }
            int i1 = 8;
            this.LineCnt = ConvertArray.ToUInt16(arr, i1);
            i1 += 2;
            this.MaxCoderPerLine = ConvertArray.ToUInt16(arr, i1);
            i1 += 2;
            // The count is read as signed. A negative count, or one greater than the remaining
            // bytes divided by 4, stops parsing there. For example, a 30-byte array has 14 bytes
            // after offset 16, which allows at most 3 pairs.
            int forwardersCnt = ConvertArray.ToInt32(arr, i1);
            i1 += 4;
            if (forwardersCnt < 0 || forwardersCnt > (arr.Length - i1) / 4)
                return;
            for (int x = 0; x < forwardersCnt; x++)
            {
                GenericContainer2<ushort, ushort> gc = new GenericContainer2<ushort, ushort>();
                gc.Value1 = ConvertArray.ToUInt16(arr, i1);
                i1 += 2;
                gc.Value2 = ConvertArray.ToUInt16(arr, i1);
                this.Forwarders.Add(gc);
                i1 += 2;
            }
            // Each trailing string needs 2 bytes for its length and then that many bytes. If
            // either is missing, parsing stops and the remaining fields keep their earlier values.
            if (arr.Length - i1 < 2)
                return;
            ushort urlLen = ConvertArray.ToUInt16(arr, i1);
            i1 += 2;
            if (urlLen > arr.Length - i1)
                return;
            this.URL = ConvertArray.ToString(arr, i1, urlLen);
            i1 += urlLen;
            if (arr.Length - i1 < 2)
                return;
            ushort pwLen = ConvertArray.ToUInt16(arr, i1);
            i1 += 2;
            if (pwLen > arr.Length - i1)
                return;
            this.Password = SecureStringTools.SecureString(ConvertArray.ToString(arr, i1, pwLen), false);
            i1 += pwLen;
            if (arr.Length - i1 < 2)
                return;
            ushort devNameLen = ConvertArray.ToUInt16(arr, i1);
            i1 += 2;
            if (devNameLen > arr.Length - i1)
                return;
            this.DeviceName = ConvertArray.ToString(arr, i1, devNameLen);
        }

        public void Clear()
        {
            // Resets every field except Index, so the object can be filled again by Set.
            this.MAC = "";
            this.LineCnt = 0;
            this.MaxCoderPerLine = 0;
            this.Forwarders.Clear();
            this.URL = "";
            this.Password = new SecureString();
            this.DeviceName = "";
        }
        #endregion
    }

    public class ConfAddRemoteDeviceCollection
    {
        #region Fields

        private Dictionary<ushort, ConfAddRemoteDevice> m_confAddRemoteDeviceByIndex = new Dictionary<ushort,ConfAddRemoteDevice>();

        #endregion

        #region Methods

        public Dictionary<ushort, ConfAddRemoteDevice> Items
        {
            get 
            {
                return this.m_confAddRemoteDeviceByIndex;
            }
        }

        public void Add(ushort index, ConfAddRemoteDevice confAddRemoteDevice)
        {
            // A null entry is ignored. The entry's Index is overwritten with the key, and an entry
            // that already has that key is replaced.
            if (confAddRemoteDevice == null)
                return;

            confAddRemoteDevice.Index = index;

            if (!this.m_confAddRemoteDeviceByIndex.ContainsKey(index))
            {
                this.m_confAddRemoteDeviceByIndex.Add(index, confAddRemoteDevice);
            }
            else
            {
                this.m_confAddRemoteDeviceByIndex[index] = confAddRemoteDevice;
            }

        }

        public void Remove(ushort index)
        {
            // Removing an index that is not present does nothing.
            if (this.m_confAddRemoteDeviceByIndex.ContainsKey(index))
            {
                this.m_confAddRemoteDeviceByIndex.Remove(index);
            }
        }

        public ConfAddRemoteDevice GetByIndex(ushort index)
        {
            ConfAddRemoteDevice ret = null;
            // Returns null when no entry has this index.
            if (!this.m_confAddRemoteDeviceByIndex.TryGetValue(index, out ret))
                return null;
            return ret;
        }

        public ConfAddRemoteDevice GetByURL(string url)
        {
            foreach (KeyValuePair<ushort, ConfAddRemoteDevice> pair in this.m_confAddRemoteDeviceByIndex)
            {
                // An entry with an empty URL never matches, even if url is empty. The first match
                // in dictionary order is returned.
                if (pair.Value.URL.Length > 0 && pair.Value.URL == url)
                    return pair.Value;
            }
            return null;
        }
        /// <summary>
        /// clears all RemoteDevices 
        /// </summary>
        public void Clear()
        {
            this.m_confAddRemoteDeviceByIndex.Clear();
        }

        #endregion
    }
}
