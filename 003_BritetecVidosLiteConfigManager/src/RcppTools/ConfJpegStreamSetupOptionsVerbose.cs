using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfJpegStreamSetupOptionsVerbose : IValueView, IReflectionAware
    {
        public string[,] VVItems
        {
            get
            {
                string[,] ret = new string[0, 0];
                return ret;
            }
        }

        /// <summary>
        /// Returned byte array
        /// |   Order  |           Format      | Data                    | Note
        /// |-------------------------------------------------------------------------------------------
        /// | 1. - Last order | chunks of max 4096    | Element                 | Assembled before using
        /// | 2. - As very last | Length=0, Type=0      | End of Tags (Inside)    | Note special case
        /// 
        /// The last value (1. & 2.) is not zero terminated.
        /// 
        /// Element
        /// |Offset |  Length   | Value  | Description
        /// |-------------------------------------------------------------------------------------------
        /// |  0-1  |  UInt16   |    52  | Accumulated element length including length and type size
        /// |  2-3  |  UInt16   |     0  | Element tag, starting with 0 then increasing by 1
        /// |  4-7  |  Int32    |     0  | Options ID
        /// |  8-11 |  UInt32   |   800  | Width
        /// | 12-15 |  UInt32   |   500  | Height
        /// 
        /// Sample 64 bytes (Bytes per \n), 64 bytes binary before converted to decimal ASCII
        /// {0,0,0,52,0,109,0,0,0,0,0,0,3,32,0,0,1,244,0,3,104,0,0,0,0,0,1,2,176,1,208,2,48,2,124,3,68,4,
        /// 4,136,0,160,1,64,1,152,1,240,1,80,0,112,0,216,0,16,0,40,0,120,0,248,0,72,0,184}
        /// 
        /// Command for creation
        /// echo -n -e "\x0A\xB1 configure provider hct1 set JpegStreamSetupOptions StreamId=1 JPEGOptions=(ID=0,Width=800,Height=500),(ID=1,Width=0,Height=124)" | nc -qw1 172.16.139.242 9999
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {

            ConfJpegStreamSetupOptionsVerbose item = new ConfJpegStreamSetupOptionsVerbose(value);
            List<ValueViewItem> res = new List<ValueViewItem>();
            ValueViewItem it_I = null;
            ValueViewItem it_II = null;

            it_I = new ValueViewItem("JPEGOptions", "");
            it_I.Expand = true;
            it_I.Nodes = new List<ValueViewItem>();
            foreach (var v in item.JpegOptions)
            {
                it_II = new ValueViewItem("ID", v.ID.ToString());
                it_II.Expand = true;
                it_II.Nodes = new List<ValueViewItem>();
                it_II.Nodes.Add(new ValueViewItem("Width", v.Width.ToString()));
                it_II.Nodes.Add(new ValueViewItem("Height", v.Height.ToString()));
                it_I.Nodes.Add(it_II);
            }
            res.Add(it_I);

            return res;
        }

        private List<JPEGOptions> m_jpegOptions = new List<JPEGOptions>();
        public List<JPEGOptions> JpegOptions { get { return m_jpegOptions; } }

        public ConfJpegStreamSetupOptionsVerbose(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            { return; }

            int start = 0;

            while (start < arr.Length)
            {
                if (!Parse(arr, ref start))
                { break; }
            }
        }

        private bool Parse(byte[] arr, ref int start)
        {
            int index = start;
            if (arr.Length - start < 2)
            {
                return false;
            }
            short len = ConvertArray.ToInt16(arr, index);
            index += 2;

            if (len == 0)
            {
                start = start + 2;      // ttl len + tag
                return true;
            }

            if (len < 4 || len > arr.Length - start)
            {
                return false;
            }

            short tag = ConvertArray.ToInt16(arr, index);
            index += 2;
            switch (tag)
            {
                default:
                    if (len >= 16)
                    {
                        m_jpegOptions.Add(new JPEGOptions(arr, index));
                    }
                    break;
            }

            start = start + len;
            return true;
        }

    }

    public class JPEGOptions
    {
        public int ID;
        public UInt32 Width;
        public UInt32 Height;

        public JPEGOptions(byte[] arr, int start)
        {
            int index = start;
            // Int32, we give minus id but not visible
            ID = ConvertArray.ToInt32(arr, index);
            index += 4;

            Width = ConvertArray.ToUInt32(arr, index);
            index += 4;

            Height = ConvertArray.ToUInt32(arr, index);
        }
    }

}
