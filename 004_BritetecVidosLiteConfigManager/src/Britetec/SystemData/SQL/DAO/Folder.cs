/*
 * One row of the folders table. A
 * device's group path "A|B|C" is stored as a chain of folders; top-level folders have parent_id 0.
 */
namespace Britetec.SystemData.SQL.DAO
{
    public class Folder
    {
        public int id { get; set; }
        public int parent_id { get; set; }
        public string name { get; set; }
        public int position { get; set; }

        /// <summary>Linked after loading (SystemDataSql.linkGroups); null for a top-level folder.</summary>
        public Folder Parent { get; set; }

        public Folder()
        {
        }

        public Folder(string name, int id, int position)
            : this(0, name, id, position)
        {
        }

        public Folder(int parent_id, string name, int id, int position)
        {
            this.parent_id = parent_id;
            this.name = name;
            this.id = id;
            this.position = position;
        }

        /// <summary>The group path of the folder, names from the top joined by '|'.</summary>
        public string Path
        {
            get { return Parent == null ? name : Parent.Path + "|" + name; }
        }
    }
}
