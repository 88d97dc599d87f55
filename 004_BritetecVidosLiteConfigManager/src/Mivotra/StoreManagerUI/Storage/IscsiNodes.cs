/*
 * Nodes of an iSCSI storage discovery: the storage system (IscsiNode, by IP address), its targets
 * (TargetNode) and the volumes (LUNs) of each target (DiskNode) with size, lock status, file
 * system and the format mode and span read from the recorder. IscsiDiscovery fills them.
 */
using System;
using System.Collections.Generic;

namespace Mivotra.StoreManagerUI.Storage
{
    public class IscsiNode
    {
        public IscsiNode(string ip)
        {
            IP = ip ?? "";
        }

        /// <summary>Copies the address only; targets found later go onto the copy.</summary>
        public IscsiNode(IscsiNode node)
            : this(node.IP)
        {
        }

        public string IP { get; }

        public List<TargetNode> Nodes { get; } = new List<TargetNode>();

        public List<TargetNode> TargetNodes
        {
            get { return new List<TargetNode>(Nodes); }
        }
    }

    public class TargetNode
    {
        public class TargetData
        {
            public string TargetId;
            public string SystemConfigId;
        }

        private readonly List<DiskNode> m_disks = new List<DiskNode>();

        public TargetNode(IscsiNode parent, string targetId, string systemConfigId)
        {
            Parent = parent;
            NodeData = new TargetData { TargetId = targetId, SystemConfigId = systemConfigId };
        }

        public IscsiNode Parent { get; }
        public TargetData NodeData { get; }

        public void AddDisk(DiskNode disk)
        {
            m_disks.Add(disk);
        }

        public List<DiskNode> GetDisks()
        {
            return new List<DiskNode>(m_disks);
        }
    }

    public class DiskNode
    {
        public DiskNode(string lun, int sizeMB, string lockStatus, string fileSystem, TargetNode parent, string systemConfigId)
        {
            Lun = lun;
            SizeMB = sizeMB;
            LockStatus = lockStatus;
            FileSystem = fileSystem;
            Parent = parent;
            SystemConfigId = systemConfigId;
        }

        public string Lun { get; }
        public int SizeMB { get; }
        public string LockStatus { get; }
        public string FileSystem { get; }
        public TargetNode Parent { get; }
        public string SystemConfigId { get; }
        public bool NotInDB { get; set; }
        public ushort FormatMode { get; private set; }
        public uint Span { get; private set; }

        public int GetDiskID()
        {
            return Convert.ToInt32(Lun, 10);
        }

        public void SetSpan(ushort formatMode, uint span)
        {
            FormatMode = formatMode;
            Span = span;
        }
    }
}
