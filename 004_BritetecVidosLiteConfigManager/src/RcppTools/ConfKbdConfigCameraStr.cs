/*
 * One camera of the IP matrix
 * keyboard's camera table (ConfKbdConfig record tagged RcppTagCode.ConfKbdConfigCameraStr).
 * Record payload: key (2, big-endian), then ValueArray: video line (1), coder (1), preset (1), the
 * camera URL and its options, each UTF-8 ending with a zero byte. The options are
 * "name=value" pairs joined by '&' (type=ONVIF marks an ONVIF camera; protocol, multicast).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfKbdConfigCameraStr
    {
        /// <summary>
        /// A new camera starts with no URL options, so it is not marked ONVIF.
        /// </summary>
        public ConfKbdConfigCameraStr(byte line, byte coder, byte preset, string url, ushort key)
        {
            Line = line;
            Coder = coder;
            Preset = preset;
            URL = url ?? string.Empty;
            URLOptions = string.Empty;
            Key = key;
        }

        /// <summary>A copy of another camera's values (ValueArray) under a new key.</summary>
        public ConfKbdConfigCameraStr(byte[] valueArray, ushort key)
        {
            // The key is set before the length check, so a values array shorter than 3 bytes still
            // gives a camera with this key, zero line, coder and preset and empty strings.
            Key = key;
            URL = URLOptions = string.Empty;
            if (valueArray == null || valueArray.Length < 3)
            {
                return;
            }
            Line = valueArray[0];
            Coder = valueArray[1];
            Preset = valueArray[2];
            int pos = 3;
            // The URL ends at the first zero byte and the options start just past it.
            URL = ReadString(valueArray, ref pos);
            URLOptions = ReadString(valueArray, ref pos);
        }

        /// <summary>Reads a record payload (key first).</summary>
        public static ConfKbdConfigCameraStr FromPayload(byte[] payload)
        {
            if (payload == null || payload.Length < 2)
            {
                return null;
            }
            // Everything after the 2-byte big-endian key is handed on as the ValueArray.
            byte[] values = new byte[payload.Length - 2];
            Array.Copy(payload, 2, values, 0, values.Length);
            return new ConfKbdConfigCameraStr(values, ConvertArray.ToUInt16(payload, 0));
        }

        public ushort Key { get; set; }
        public byte Line { get; set; }
        public byte Coder { get; set; }
        public byte Preset { get; set; }
        public string URL { get; set; }
        public string URLOptions { get; set; }

        /// <summary>
        /// Builds the bytes the second constructor reads: line, coder, preset, URL, zero byte,
        /// options, zero byte; with URL "ab" and no options that is 3 + 3 + 1 = 7 bytes.
        /// </summary>
        public byte[] ValueArray
        {
            get
            {
                List<byte> b = new List<byte> { Line, Coder, Preset };
                b.AddRange(Encoding.UTF8.GetBytes(URL ?? string.Empty));
                b.Add(0);
                b.AddRange(Encoding.UTF8.GetBytes(URLOptions ?? string.Empty));
                b.Add(0);
                return b.ToArray();
            }
        }

        /// <summary>
        /// Puts the key in front of ValueArray, big-endian, which is the layout FromPayload reads,
        /// so the two round-trip.
        /// </summary>
        public byte[] GetPayload()
        {
            return new[] { (byte)(Key >> 8), (byte)Key }.Concat(ValueArray).ToArray();
        }

        public bool IsONVIF
        {
            get
            {
                string type;
                // Only an option named "type" whose value is exactly "ONVIF" counts; the
                // comparison is case-sensitive.
                return GetUrlOptions().TryGetValue("type", out type) && type == "ONVIF";
            }
            set
            {
                // Setting goes through GetUrlOptions and SetUrlOptions, so the whole options
                // string is rebuilt: empty parts vanish, a part without '=' comes back as "name=",
                // and a repeated name keeps only its last value.
                Dictionary<string, string> urlOptions = GetUrlOptions();
                if (value)
                {
                    urlOptions["type"] = "ONVIF";
                }
                else
                {
                    urlOptions.Remove("type");
                }
                SetUrlOptions(urlOptions);
            }
        }

        public Url GetUrl()
        {
            return new Url(URL ?? string.Empty);
        }

        public void SetUrl(string url, string urlOptions)
        {
            URL = url ?? string.Empty;
            if (urlOptions != null)
            {
                // The ONVIF mark is read from the old options before they are replaced and added
                // again afterwards, so new options cannot drop a mark the camera already had; a
                // null urlOptions leaves the options as they were.
                bool onvif = IsONVIF;
                URLOptions = urlOptions;
                if (onvif)
                {
                    IsONVIF = true;
                }
            }
        }

        public Dictionary<string, string> GetUrlOptions()
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            foreach (string part in (URLOptions ?? string.Empty).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Only the first '=' splits, so "a=b=c" gives name "a" and value "b=c"; a part
                // with no '=' is a name with an empty value.
                int eq = part.IndexOf('=');
                options[eq < 0 ? part : part.Substring(0, eq)] = eq < 0 ? string.Empty : part.Substring(eq + 1);
            }
            return options;
        }

        public void SetUrlOptions(Dictionary<string, string> options)
        {
            // Writes every pair as "name=value" joined by '&', the form GetUrlOptions splits
            // again.
            URLOptions = string.Join("&", options.Select(kv => kv.Key + "=" + kv.Value));
        }

        private static string ReadString(byte[] arr, ref int pos)
        {
            int start = pos;
            // Scans to the next zero byte or to the end of the array, whichever comes first.
            while (pos < arr.Length && arr[pos] != 0)
            {
                pos++;
            }
            string s = Encoding.UTF8.GetString(arr, start, pos - start);
            // Steps past the zero byte so pos points at the start of the next string.
            pos++;
            return s;
        }

        /// <summary>
        /// Expects a record payload with the key first; a value under 2 bytes gives an empty list.
        /// </summary>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {
            ConfKbdConfigCameraStr c = FromPayload(value);
            List<ValueViewItem> items = new List<ValueViewItem>();
            if (c != null)
            {
                items.Add(new ValueViewItem("Key", c.Key));
                items.Add(new ValueViewItem("Line", c.Line));
                items.Add(new ValueViewItem("Coder", c.Coder));
                items.Add(new ValueViewItem("Preset", c.Preset));
                items.Add(new ValueViewItem("URL", c.URL));
                items.Add(new ValueViewItem("URL options", c.URLOptions));
            }
            return items;
        }
    }
}
