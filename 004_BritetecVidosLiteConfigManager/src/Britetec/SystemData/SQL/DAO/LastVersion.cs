/*
 * The rows last loaded from the
 * database and the change version they were read at. It is the parameter object of the countChanged
 * queries (@last_version).
 */
using System.Collections.Generic;

namespace Britetec.SystemData.SQL.DAO
{
    public class LastVersion
    {
        public IEnumerable<Device> Devices { get; set; }
        public IEnumerable<Camera> Cameras { get; set; }
        public IEnumerable<Folder> Folders { get; set; }
        public IEnumerable<Tag> Tags { get; set; }
        public long last_version { get; set; }
    }
}
