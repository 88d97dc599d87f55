/*
 * The options of the video output
 * standard (0x0D0E), as VideoInputFormat and DynLayoutTools read them: a sequence of tagged records
 * (tag 2 bytes = the option's ID, payload length 2 bytes, big-endian; see TagLengthRecords), each
 * one a ConfVideoOutStandardOptionsItem.
 */
using System.Collections.Generic;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
    public class ConfVideoOutStandardOptions
    {
        private readonly List<ConfVideoOutStandardOptionsItem> m_items;

        public ConfVideoOutStandardOptions(byte[] value)
        {
            ValueArray = value;
            m_items = TagLengthRecords.Read(value).Select(r => new ConfVideoOutStandardOptionsItem(r.Key, r.Value)).ToList();
        }

        /// <summary>The record as received.</summary>
        public byte[] ValueArray { get; }

        public List<ConfVideoOutStandardOptionsItem> Get()
        {
            return m_items;
        }
    }
}
