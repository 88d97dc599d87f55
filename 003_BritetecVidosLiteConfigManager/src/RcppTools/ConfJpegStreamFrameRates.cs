using Britetec.VidosLite.ConfigManager.Utility;
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfJpegStreamFrameRates : IValueView, IReflectionAware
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
        /// |   Order           | Format             | Data                        | Note
        /// |-------------------------------------------------------------------------------------------
        /// | 1. - Last order   | chunks of max 4096 | Element                     | Assembled before using
        /// | 2. - As very last | Length=0, Type=0   | End of Tags (Inside blocks) | Note special case
        /// 
        /// The last value (1. & 2.) is not zero terminated.
        /// 
        /// Element
        /// |Offset |  Length   | Value  | Description
        /// |-------------------------------------------------------------------------------------------
        /// |  0-1  |  UInt16   |        | Element length accumulated inner tags + 4 for tag and len
        /// |  2-3  |  UInt16   |  0x01  | Element tag (Max 10 elements in JSon configuration format)
        /// | n * 4 |  n*Uint32 |  Data  | Maximum frame rate n elements
        /// 
        /// 
        /// Sample 64 bytes (Bytes per \n), 64 bytes binary before converted to decimal ASCII
        /// {0,0,0,2,0,20,8,98,12,228,20,0,188,2,132,3,244,1,2,176,1,208,2,48,2,124,3,68,4,
        /// 4,136,0,160,1,64,1,152,1,240,1,80,0,112,0,216,0,16,0,40,0,120,0,248,0,72,0,184}
        /// 
        /// Command for creation
        /// echo -n -e "\x0A\xB1 configure provider hct1 set JpegStreamFrameRate StreamId=1 MaximumFrameRate=264,800,100,84,120,80,128,172,76,160,252,72,160,208,124,176,248,80,160,92,76,64)" | nc -qw1 172.16.139.242 9999
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<ValueViewItem> GetValueViewItems(byte[] value)
        {

            ConfJpegStreamFrameRates item = new ConfJpegStreamFrameRates(value);
            List<ValueViewItem> res = new List<ValueViewItem>();
            ValueViewItem it_I = new ValueViewItem("Maximum frame rates", "");
            it_I.Expand = true;
            it_I.Nodes = new List<ValueViewItem>();
            foreach (UInt32 uItem in item.MaximumFrameRates)
            {
                it_I.Nodes.Add(new ValueViewItem("", uItem.ToString()));
            }
            res.Add(it_I);
            return res;
        }

        private List<UInt32> m_maximumFrameRates = new List<UInt32>();
        public List<UInt32> MaximumFrameRates { get { return m_maximumFrameRates; } }

        public ConfJpegStreamFrameRates(byte[] arr)
        {
            if (arr == null || arr.Length < 4)
            {
                return;
            }

            int start = 0;
            while(start < arr.Length)
            {
                if(!Parse(arr, ref start))
                {
                    break;
                }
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
                start = start + 2;
                return true;
            }

            if (len < 4 || len > arr.Length - start)
            {
                return false;
            }

            short tag = ConvertArray.ToInt16(arr, index);
            index += 2;
            switch(tag)
            {
                case 1:
                    int c = (len - 4) / 4;
                    for(int  i=0; i< c; i++)
                    {
                        m_maximumFrameRates.Add(ConvertArray.ToUInt32(arr, index));
                        index += 4;
                    }
                    break;
            }

            start = start + len;
            return true;
        }
    }
}
