/*
 * Parses one disk-format progress message from a recorder into read-only values. It reads
 * fixed-size fields in wire order and turns the 32-bit address into dotted text. Parse failures
 * are logged instead of thrown, so the object can be left partly filled.
 */
using System;
using Britetec.Util;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;

namespace Britetec.SystemData
{
    public class FormatStatus
    {
        private readonly object m_sender;
        private readonly IRcpHeader m_hdr;
        private readonly ushort m_step;
        private readonly ushort m_status;
        public Format_Step Step { get { return (Format_Step)m_step; } }
        public Format_Status Status { get { return (Format_Status)m_status; } }
        public ushort Progress { get; }
        private readonly uint m_ip_digit;
        public String IP { get; }
        private readonly ushort m_target_idx_digit;
        public String TargetID { get; }
        private readonly ushort m_lun_digit;
        public String LunID { get; }
        public Byte ErrorCode { get; }
        private readonly Byte m_reserved;

        //HDR RcpInputStream
        public FormatStatus(object sender, IRcpHeader hdr, RcpInputStream ris)
        {
            // Fields must be read in this order: step, status, progress, address, target, LUN,
            // error code and one reserved byte. If a read throws, every later field keeps its
            // default; for example, IP stays null.
            try
            {
                this.m_sender = sender;
                this.m_hdr = hdr;

                // Data
                this.m_step = Convert.ToUInt16(ris.readOctet());
                this.m_status = Convert.ToUInt16(ris.readOctet());

                this.Progress = ris.readUShort();

                this.m_ip_digit = ris.readULong();
                this.IP = this.GetIpAddressString(this.m_ip_digit);

                this.m_target_idx_digit = Convert.ToUInt16(ris.readOctet());
                this.TargetID = this.m_target_idx_digit.ToString();

                this.m_lun_digit = Convert.ToUInt16(ris.readOctet());
                this.LunID = this.m_lun_digit.ToString();

                this.ErrorCode = ris.readOctet();
                this.m_reserved = ris.readOctet();

                // A nonzero error code only adds a log line naming the address, target and LUN;
                // the object is built the same way.
                if (this.ErrorCode != (byte)0)
                {
                    Logger.Log("EventDataClasses", "FormatStatus: IP: " + this.IP + " TargetID: " + this.TargetID + " LunID: " + this.LunID);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("EventDataClasses", "FormatStatus: Error: " + ex.ToString());
            }
        }

        private string GetIpAddressString(uint addr)
        {
            uint b4 = (addr & 0xff000000) >> 24;
            uint b3 = (addr & 0x00ff0000) >> 16;
            uint b2 = (addr & 0x0000ff00) >> 8;
            uint b1 = (addr & 0x000000ff);

            String ip = b4.ToString() + "." + b3.ToString() + "." + b2.ToString() + "." + b1.ToString();
            return ip;
        }
    }
}
