/*
 * What a grid view column shows, kept in its header's Tag: the layout node (and its absolute
 * control ID and page), the header, and the group and second-line captions above it. Index is the
 * header's position among the tree's columns; Property is the known device property the column
 * holds (the header's own for the tree's columns, else see GridViewTree.GetKnownProperty).
 */
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.DBControls;
using ColumnHeader = DevComponents.AdvTree.ColumnHeader;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
    public class ColumnsDescriptor
    {
        /// <summary>The caption lines above a column's own header text.</summary>
        public enum HeaderLevel
        {
            Group,
            Aux
        }

        public string AbsoluteCID { get; set; } = "";
        public string PageAbsoluteCID { get; set; } = "";
        public ConfigXmlNode XmlNode { get; set; }
        public ColumnHeader Header { get; set; }
        public string GroupHeader { get; set; }
        public string AuxHeader { get; set; }

        public int Index
        {
            get { return Header == null ? -1 : Header.Index; }
        }

        public DBProperty Property
        {
            get
            {
                if (Header == null)
                    return DBProperty.Undefined;
                // the tree's own columns name their property in the header (DBTreeListView.AddColumnHead)
                AdvTreeColumnHeader header = Header as AdvTreeColumnHeader;
                if (header != null && header.Property != DBProperty.Undefined)
                    return header.Property;
                return GridViewTree.GetKnownProperty(Header);
            }
        }
    }
}
