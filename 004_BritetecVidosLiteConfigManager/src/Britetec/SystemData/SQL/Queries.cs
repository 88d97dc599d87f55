/*
 * The SQL texts of the system store, one member per statement SystemDataSql runs through
 * Dapper. Values always come as parameters (@name) from the parameter object of the call. The texts
 * here are common SQL; each engine (MySql, MsSql) derives and gives its own schema scripts,
 * change-version and rights queries, and where its dialect differs.
 *
 * Tables: metadata(name, value), folders(id, parent_id, name, position), devices(id, url, name,
 * mac, type, typeids, firmware, ctn, pool, clusterid, folder, position), cameras(device_id, line,
 * name), tags(device_id, name, value). Every data table has a version column: the change version
 * of its last insert or update, used by the countChanged queries.
 */
using System.Collections.Generic;

namespace Britetec.SystemData.SQL
{
    internal abstract class Queries
    {
        /// <summary>Schema (MsSql) or database (MySql) that holds the tables.</summary>
        public abstract string schema { get; }
        public string metadata_table_name => "metadata";
        public abstract string checkIfTableExists { get; }

        /// <summary>Schema scripts by version; keys above 255 are schema versions, applied in order.</summary>
        public abstract Dictionary<int, string[]> CreateQueries();

        /// <summary>Parts of scripts that must not run inside the open transaction.</summary>
        public virtual string[] commitTransactionNeededFor => new string[0];

        // metadata
        public string selectMetadata => "SELECT name, value FROM metadata";
        public string countProperty => "SELECT COUNT(*) FROM metadata WHERE name = @name";
        public string insertProperty => "INSERT INTO metadata (name, value) VALUES (@name, @value)";
        public string updateProperty => "UPDATE metadata SET value = @value WHERE name = @name";

        // rights of the current user on the tables
        public abstract string hasWriteRights { get; }
        public abstract string hasReadRights { get; }

        // change detection: the current change version and the rows changed or deleted after @last_version
        public abstract string currentVersion { get; }
        public abstract string countChangedDevices { get; }
        public abstract string countChangedCameras { get; }
        public abstract string countChangedFolders { get; }
        public abstract string countChangedTags { get; }

        // devices
        public string selectDevices => "SELECT id, url, name, mac, type, typeids, firmware, ctn, pool, clusterid, folder, position FROM devices ORDER BY position, id";
        public string selectDeviceIDs => "SELECT id FROM devices";
        public string countDevice => "SELECT COUNT(*) FROM devices";
        public string countDeviceByID => "SELECT COUNT(*) FROM devices WHERE id = @id";
        public string insertDevice => "INSERT INTO devices (id, url, name, mac, type, typeids, firmware, ctn, pool, clusterid, folder, position) VALUES (@id, @url, @name, @mac, @type, @typeids, @firmware, @ctn, @pool, @clusterid, @folder, @position)";
        public string updateDevice => "UPDATE devices SET url = @url, name = @name, mac = @mac, type = @type, typeids = @typeids, firmware = @firmware, ctn = @ctn, pool = @pool, clusterid = @clusterid, folder = @folder, position = @position WHERE id = @id";
        public string updateURL => "UPDATE devices SET url = @url WHERE id = @id";
        public string maxPos => "SELECT COALESCE(MAX(position), 0) FROM devices";
        /// <summary>Numbers the devices 0, 1, 2 ... in their current order.</summary>
        public abstract string setDeviceOrder { get; }
        public string deleteDevices => "DELETE FROM devices";
        public string deleteDeviceByID => "DELETE FROM devices WHERE id = @id";

        // cameras
        public string selectCameras => "SELECT device_id, line, name FROM cameras ORDER BY device_id, line";
        public string selectCamerasIDsByDevice => "SELECT device_id, line FROM cameras WHERE device_id = @device_id";
        public string insertCamera => "INSERT INTO cameras (device_id, line, name) VALUES (@device_id, @line, @name)";
        public string updateCamera => "UPDATE cameras SET name = @name WHERE device_id = @device_id AND line = @line";
        public string deleteCameras => "DELETE FROM cameras";
        public string deleteCameraByID => "DELETE FROM cameras WHERE device_id = @device_id AND line = @line";
        public string deleteCamerasByDeviceID => "DELETE FROM cameras WHERE device_id = @id";
        public string deleteCameraByDeviceAndLine => "DELETE FROM cameras WHERE device_id = @id AND line = @line";

        // folders
        public string selectFolders => "SELECT id, parent_id, name, position FROM folders";
        public string selectFolderID => "SELECT id FROM folders WHERE parent_id = @parent_id AND name = @name";
        public string selectTopLevelFolderID => "SELECT id FROM folders WHERE parent_id = 0 AND name = @name";
        public string insertGroup => "INSERT INTO folders (parent_id, name, position) VALUES (0, @name, @position)";
        public string insertChildFolder => "INSERT INTO folders (parent_id, name, position) VALUES (@parent_id, @name, @position)";
        public string updateGroupOrder => "UPDATE folders SET position = @position WHERE id = @id";
        public string countFolders => "SELECT COUNT(*) FROM folders";
        public string deleteLeafFolders => "DELETE FROM folders WHERE id NOT IN (SELECT p.parent_id FROM (SELECT parent_id FROM folders) p)";
        public string selectFoldersWithoutReferences => "SELECT f.id FROM folders f WHERE NOT EXISTS (SELECT 1 FROM devices d WHERE d.folder = f.id) AND NOT EXISTS (SELECT 1 FROM folders c WHERE c.parent_id = f.id)";
        public string deleteGroupByID => "DELETE FROM folders WHERE id = @id";

        // tags
        public string selectTags => "SELECT device_id, name, value FROM tags";
        public string insertTag => "INSERT INTO tags (device_id, name, value) VALUES (@device_id, @name, @value)";
        public string deleteTags => "DELETE FROM tags";
        public string deleteTagsByDeviceID => "DELETE FROM tags WHERE device_id = @id";
    }
}
