/*
 * Keeps an in-memory copy of the users and groups of each system configuration, keyed by its
 * ISystemConfig instance. ReadDatabase connects and fetches the /system subtree as XML. It fills a
 * DatabaseSet with users keyed by name and groups keyed by numeric ID. GetGroup and GetUser then
 * find or create entries in that set. WriteDatabase turns the set back into markup, stores it
 * under /system/users and waits for the change notification for that write. Reading, reloading and
 * writing lock the shared dictionary, but the lookup methods do not, and a configuration must be
 * read first or they return null or false.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using System.Threading.Tasks;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class UserManagementAssistent
    {
        #region Data Classes

        /// <summary>
        /// Represents a user
        /// </summary>
        public class User
        {
            public string Name = "";
            public string Password = "";
            /// <summary>
            /// Refers to a Group.GroupID in the same set; it is 0 when the user node had no group
            /// element.
            /// </summary>
            public int GroupID;

            /// <summary>
            /// Create a new User
            /// </summary>
            /// <param name="groupID">ID of the group the user belongs to</param>
            /// <param name="name">user's name</param>
            /// <param name="password">user's password</param>
            public User(int groupID, string name, string password)
            {
                this.GroupID = groupID;
                this.Name = name;
                this.Password = password;
            }
        }

        /// <summary>
        /// Represents a user group
        /// </summary>
        public class Group
        {
            public string Name = "";
            public uint Priority = 0;
            /// <summary>
            /// Stored and written back unchanged; GetGroup gives groups it creates UInt32.MaxValue,
            /// which sets every bit.
            /// </summary>
            public uint Permission = 0;
            public int GroupID = 0;

            public Group(int groupID, string name, uint priority, uint permission)
            {
                this.Name = name;
                this.GroupID = groupID;
                this.Priority = priority;
                this.Permission = permission;
            }
        }

        /// <summary>
        /// List of users and groups for one instance
        /// </summary>
        public class DatabaseSet
        {
            /// <summary>
            /// Users are keyed by name and groups by ID, so on a read a later node with the same
            /// key replaces the earlier one.
            /// </summary>
            public Dictionary<string, User> Users = new Dictionary<string, User>();
            public Dictionary<int, Group> Groups = new Dictionary<int, Group>();
        }
        #endregion

        /// <summary>
        /// A dictionary per ISystemConfig instance that represents all user ids and group ids
        /// </summary>
        Dictionary<ISystemConfig, DatabaseSet> m_management = new Dictionary<ISystemConfig, DatabaseSet>();

        /// <summary>
        /// The lock covers only returning the reference; callers that enumerate or change the
        /// dictionary do so outside it.
        /// </summary>
        public Dictionary<ISystemConfig, DatabaseSet> UserManagementData
        {
            get
            { lock (m_management) { return m_management; } }
        }

        /// <summary>
        /// If not connected, calls Connect and polls the status up to 20 times, 100 ms apart, so it
        /// blocks the calling thread for about two seconds at most. Callers hold the m_management
        /// lock while it runs, so every other locked call waits as well.
        /// </summary>
        private bool ConnectDatabase(ISystemConfig systemConfig)
        {
            if (systemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
            {
                systemConfig.Connect();
                for (int i = 0; i < 20; i++)
                {
                    if (systemConfig.ConnectionStatus == SCDBConnectionStatus.Connected)
                        break;
                    System.Threading.Thread.Sleep(100);
                }
            }
            if (systemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
                return false;

            return true;
        }

        /// <summary>
        /// Reads the entire user and group database into memory. Any previous data will be overridden
        /// </summary>
        /// <param name="systemConfig"></param>
        /// <returns>true on success</returns>
        public bool ReadDatabase(ISystemConfig systemConfig)
        {
            bool badDatabase = false;
            lock (m_management)
            {
                if (ConnectDatabase(systemConfig) == false)
                    return false;

                if (systemConfig == null)
                    return false;

                // An existing set is kept rather than cleared, so entries that are no longer in
                // the database stay; ReloadDatabase clears the set before reading.
                if (!m_management.ContainsKey(systemConfig))
                    m_management.Add(systemConfig, new DatabaseSet());

                // The configuration's write lock is held for the whole fetch and parse, and the
                // finally block releases it even when parsing throws.
                systemConfig.SafetyLock.EnterWriteLock();
                try
                {
                    // Wrapping the value in a <system> root lets several top-level elements parse
                    // as one document; for example "<users>…</users><x/>" becomes a system element
                    // with two children.
                    string users = "<system>" + systemConfig.GetValue("/system", "") + "</system>";
                    XmlDocument doc = new XmlDocument();
                    doc.InnerXml = users;

                    // Only user and group elements that sit directly inside a users element are
                    // taken; everything else is skipped.
                    foreach (XmlNode systemNode in doc.ChildNodes)
                    {
                        if (systemNode.Name != "system")
                            continue;

                        foreach (XmlNode node in systemNode.ChildNodes)
                        {
                            if (node.Name != "users")
                                continue;

                            foreach (XmlNode userNode in node.ChildNodes)
                            {
                                if (userNode.Name == "user")
                                    AddUser(systemConfig, userNode);
                                else if (userNode.Name == "group")
                                    AddGroup(systemConfig, userNode);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // Malformed XML or a non-numeric number ends the read with false, and the
                    // entries added before the failure stay in the set.
                    badDatabase = true;
                }
                finally
                {
                    systemConfig.SafetyLock.ExitWriteLock();
                }
            }
            if (badDatabase == true)
                return false;
            return true;
        }

        /// <summary>
        /// Missing parts default to an empty name, an empty password and group 0. Convert.ToInt32
        /// throws on empty or non-numeric group text, and ReadDatabase catches that.
        /// </summary>
        private void AddUser(ISystemConfig systemConfig, XmlNode node)
        {
            string name = "";
            int groupID = 0;
            string password = "";

            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.Name == "name")
                    name = att.Value;
            }

            foreach (XmlNode user in node.ChildNodes)
            {
                if (user.Name == "password")
                    password = user.InnerText;
                else if (user.Name == "group")
                    groupID = Convert.ToInt32(user.InnerText);
            }

            User u = new User(groupID, name, password);

            // Remove followed by Add replaces a user of the same name, so the last node read wins.
            if (m_management[systemConfig].Users.ContainsKey(name))
                m_management[systemConfig].Users.Remove(name);

            m_management[systemConfig].Users.Add(name, u);
        }

        /// <summary>
        /// Missing parts default to ID 0, an empty name and zeros. Convert.ToUInt32 throws on
        /// negative or non-numeric text, and ReadDatabase catches that.
        /// </summary>
        private void AddGroup(ISystemConfig systemConfig, XmlNode node)
        {
            int id = 0;
            string name = "";
            uint priority = 0;
            uint permission = 0;

            foreach (XmlAttribute att in node.Attributes)
            {
                if (att.Name == "id")
                    id = Convert.ToInt32(att.Value);
            }

            foreach (XmlNode user in node.ChildNodes)
            {
                if (user.Name == "name")
                    name = user.InnerText;
                else if (user.Name == "priority")
                    priority = Convert.ToUInt32(user.InnerText);
                else if (user.Name == "permissions")
                    permission = Convert.ToUInt32(user.InnerText);
            }

            Group g = new Group(id, name, priority, permission);

            if (m_management[systemConfig].Groups.ContainsKey(id))
                m_management[systemConfig].Groups.Remove(id);

            m_management[systemConfig].Groups.Add(id, g);
        }

        /// <summary>
        /// The clear and the read run under one lock, so no other locked call sees the set
        /// half-filled. Monitor locks are re-entrant, so ReadDatabase can take the same lock again.
        /// The read's result is not passed on, so a failed read leaves the set empty or partly
        /// filled.
        /// </summary>
        public void ReloadDatabase(ISystemConfig systemConfig)
        {
            lock (m_management)
            {
                if (m_management.ContainsKey(systemConfig))
                {
                    m_management[systemConfig].Groups.Clear();
                    m_management[systemConfig].Users.Clear();
                }
                ReadDatabase(systemConfig);
            }
        }

        /// <summary>
        /// writes the entire management database
        /// </summary>
        /// <param name="systemConfig"></param>
        public async Task<bool> WriteDatabase(ISystemConfig systemConfig, CancellationToken ct)
        {
            // The semaphore starts at 0 with a maximum of 1, so the wait below completes only when
            // the handler releases it. The same instance goes to SetValue as the tag, which lets
            // the handler recognise the notification for this write.
            SemaphoreSlim sem = new SemaphoreSlim(0, 1);
            SystemConfig.SystemConfig.SCDBChangedEvent onChanged = null;
            lock (m_management)
            {
                if (ConnectDatabase(systemConfig) == false)
                    return false;

                if (m_management.TryGetValue(systemConfig, out DatabaseSet ds) == false)
                    return false;

                string dbstring = GetDBString(ds);

                // The variable is declared before the lambda is assigned so that the lambda can
                // refer to itself when it unsubscribes.
                onChanged = (dbID, args) =>
                {
                    SemaphoreSlim changedSem = args.OTag as SemaphoreSlim;
                    // Notifications tagged with anything else, including writes made by other
                    // calls, are ignored.
                    if (changedSem == null || changedSem != sem)
                        return;

                    // Action 0 on /system/users counts as completion of this write. The handler
                    // unsubscribes, and the CurrentCount check stops a second Release from going
                    // over the maximum of 1, which would throw.
                    if (args.Action == 0 && args.XPath == "/system/users")
                    {
                        systemConfig.scDBChanged -= onChanged;
                        if (changedSem.CurrentCount == 0)
                            changedSem.Release();
                    }
                };
                // The handler is subscribed before SetValue so that a notification raised during
                // SetValue is not missed.
                systemConfig.scDBChanged += onChanged;

                systemConfig.SetValue("/system/users", dbstring, sem);
            }

            try
            {
                // The lock has already been released here, so the handler can run and other
                // callers are not blocked during the wait of up to 10000 ms. WaitAsync's boolean
                // is not checked: a timeout falls through to the check below, and only
                // cancellation yields false, either as a thrown exception or through the token.
                await sem.WaitAsync(10000, ct);
            }
            catch
            {
                return false;
            }
            finally
            {
                systemConfig.scDBChanged -= onChanged;
            }
            return !ct.IsCancellationRequested;
        }

        /// <summary>
        /// Translates the user and groups data into a string to be written in the file system
        /// </summary>
        /// <param name="ds">DatabaseSet containing user and group information</param>
        private string GetDBString(DatabaseSet ds)
        {
            // Users come first, then groups, in the dictionaries' enumeration order, with no
            // wrapping element. For example, user "a" in group 101 plus group 101 "administrator"
            // gives <user name="a"><password></password><group>101</group></user><group
            // id="101"><name>administrator</name><priority>…</priority><permissions>…</permissions></group>.
            string dbString = "";

            foreach (User u in ds.Users.Values)
                dbString += GetUserString(u);

            foreach (Group g in ds.Groups.Values)
                dbString += GetGroupString(g);

            return dbString;
        }

        /// <summary>
        /// Translates the user data into a string to be written in the file system
        /// </summary>
        /// <param name="u">user information</param>
        private string GetUserString(User u)
        {
            string dbString = "";

            // SecurityElement.Escape turns <, >, &, " and ' into entities so that text fields
            // cannot break the markup. The password is written as given, escaped only for XML, and
            // the numeric fields need no escaping.
            dbString += "<user name=\"" + System.Security.SecurityElement.Escape(u.Name) + "\">";

            dbString += "<password>" + System.Security.SecurityElement.Escape(u.Password) + "</password>";
            dbString += "<group>" + u.GroupID.ToString() + "</group>";
            dbString += "</user>";

            return dbString;
        }

        /// <summary>
        /// Translates the group data into a string to be written in the file system
        /// </summary>
        /// <param name="g">group data</param>
        private string GetGroupString(Group g)
        {
            string dbString = "";

            dbString += "<group id=\"" + g.GroupID.ToString() + "\">";

            dbString += "<name>" + System.Security.SecurityElement.Escape(g.Name) + "</name>";
            dbString += "<priority>" + g.Priority.ToString() + "</priority>";
            dbString += "<permissions>" + g.Permission.ToString() + "</permissions>";
            dbString += "</group>";

            return dbString;
        }

        /// <summary>
        /// Looks in the database file whether a group name is available
        /// </summary>
        /// <param name="db">user database set</param>
        /// <param name="groupName">name to check</param>
        private bool GroupAvailable(DatabaseSet db, string groupName)
        {
            // Returns true when some group already has exactly this name; the comparison is
            // case-sensitive and uses only the in-memory set.
            foreach (Group g in db.Groups.Values)
            {
                if (g.Name == groupName)
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Searches by value rather than by the dictionary key. A missing ID is logged and gives
        /// "unknown", so GetGroup(int) then finds or creates a group named "unknown".
        /// </summary>
        private string GetGroupName(DatabaseSet db, int groupID)
        {
            foreach (Group g in db.Groups.Values)
            {
                if (g.GroupID == groupID)
                    return g.Name;
            }
            Logger.Log("UserManagementAssisten->GetGroupName", "Could not find group ID: " + groupID.ToString());
            return "unknown";
        }

        /// <summary>
        /// Returns or creates (and returns) a group by group id
        /// </summary>
        /// <param name="systemConfig">system config to work with</param>
        /// <param name="groupID">group id to search</param>
        public Group GetGroup(ISystemConfig systemConfig, int groupID)
        {
            // Resolves the ID to a name and delegates to the name-based overload; the m_management
            // lock is not taken.
            DatabaseSet db = null;
            if (m_management.TryGetValue(systemConfig, out db) == false)
                return null;

            return GetGroup(systemConfig, GetGroupName(db, groupID));
        }

        /// <summary>
        /// Returns or creates (and returns) a group by name
        /// </summary>
        /// <param name="systemConfig">system config to work with</param>
        /// <param name="groupName">Name of the group to be searched or created</param>
        public Group GetGroup(ISystemConfig systemConfig, string groupName)
        {
            // Looks up a group by name and creates one with every permission bit set when none
            // matches; either way it makes sure a standard user exists for the group.
            string userNameForAdmin = "admin";

            DatabaseSet db = null;
            if (m_management.TryGetValue(systemConfig, out db) == false)
                return null;

            // New IDs start at 101, or at 1 on a SystemConfigServer. The scan below raises the
            // value above every ID it passes: with groups 101 and 102 and no match, the new group
            // gets 103.
            int nextGroupID = 101;
            if (systemConfig as SystemConfigServer != null)
                nextGroupID = 1;

            string realGroupName = groupName;
            //bad gui solution... name administrator are shown instead of admin. It's not save to pass
            // administrator through all other applications
            if (groupName == "administrator")
            {
                if (GetGroupName(db, 101) == userNameForAdmin)
                    groupName = userNameForAdmin;
            }

            Group g = null;

            foreach (Group tmpGroup in db.Groups.Values) //look in our group database if group allready exists
            {
                if (tmpGroup.Name == groupName)
                {
                    g = tmpGroup;
                    break;
                }
                // The loop stops at the first match, so after a match nextGroupID reflects only
                // the groups enumerated before it.
                if (tmpGroup.GroupID >= nextGroupID)
                    nextGroupID = tmpGroup.GroupID + 1;
            }

            if (g == null) // group was not found, so create a new one
            {
                //create a new group with full rights
                g = new Group(nextGroupID, groupName, 2, 2);
                g.Permission = (UInt32.MaxValue);

                // nextGroupID is above every existing ID when no group matched, so this Add cannot
                // hit a duplicate key.
                db.Groups.Add(nextGroupID, g);
            }

            //special handling for service administrator
            if (g.GroupID == 101)
            {
                // Use translated value "administrator", if it's an admin group.
                g.Name = "administrator";
            }

            //on a server the standard user of the first group is "srvadmin"
            if (systemConfig as SystemConfigServer != null && g.GroupID == 1)
                GetUser(systemConfig, "srvadmin", g.GroupID);
            else
                GetUser(systemConfig, realGroupName, g.GroupID); //construct a standard user for any admin group

            return g;
        }

        /// <summary>
        /// Adds (or returns) a user by user name
        /// </summary>
        /// <param name="systemConfig">system config to work with</param>
        /// <param name="userName">user name to find and return</param>
        /// <param name="groupID">Group id the user belongs to</param>
        public User GetUser(ISystemConfig systemConfig, string userName, int groupID)
        {
            // Returns null when the configuration has not been read. A new user gets an empty
            // password; an existing one keeps its password but takes the given group, so this call
            // also moves users between groups.
            DatabaseSet db = null;
            if (m_management.TryGetValue(systemConfig, out db) == false)
                return null;

            User u = null;
            if (db.Users.TryGetValue(userName, out u) == false)
            {
                u = new User(groupID, userName, "");
                db.Users.Add(userName, u);
            }
            else
            {
                u.GroupID = groupID;
            }

            return u;
        }

        /// <summary>
        /// Returns whether a group is available by group name
        /// </summary>
        /// <param name="groupName">name of the group</param>
        /// <param name="systemConfig">system config to work with</param>
        public bool GroupExists(string groupName, ISystemConfig systemConfig)
        {
            // Returns false when the configuration has not been read; names must match exactly,
            // including case.
            DatabaseSet db = null;
            if (m_management.TryGetValue(systemConfig, out db) == false)
                return false;

            foreach (Group g in db.Groups.Values)
            {
                if (g.Name == groupName)
                    return true;
            }
            return false;
        }
    }
}
