/*
 * The users kept in the system
 * configuration (/system/users/user[@name] with password), read by the admin password check when a
 * store is opened.
 */
using System.Collections.Generic;
using System.Security;
using System.Xml;

namespace Britetec.VidosLite.ConfigManager.SystemConfig.SCElements
{
  public class SCUser : SCElementBase
  {
    public SCUser()
    {
      m_nodeType = SCNodeType.user;
    }

    public string Name
    {
      get { return GetAttribute("name", string.Empty); }
    }

    public SecureString SecurePassword
    {
      get
      {
        // Builds a new read-only copy from the password child's text on each read; with no
        // password node it is empty.
        var password = new SecureString();
        foreach (char c in DbXML.GetNodeValue("password") ?? string.Empty)
          password.AppendChar(c);
        password.MakeReadOnly();
        return password;
      }
    }
  }

  public class SCFetchUser
  {
    private readonly Dictionary<string, SCUser> m_users = new Dictionary<string, SCUser>();

    public void Fetch(ISystemConfig systemConfig)
    {
      // The previous users are cleared first, so a failed read (ok false) leaves GetUser returning
      // null for every name.
      m_users.Clear();
      bool ok = false;
      string inner = systemConfig.GetValue(SCUtils.XPath(SCNodeType.users), ref ok);
      if (!ok)
        return;
      XmlElement users = SCFactory.Instance.Doc.CreateElement(SCUtils.NodeNamesByTypes[SCNodeType.users]);
      users.InnerXml = inner;
      foreach (XmlNode node in users.SelectNodes(SCUtils.NodeNamesByTypes[SCNodeType.user]))
      {
        var user = new SCUser();
        user.Create(node as XmlElement, systemConfig);
        // Users are keyed by their name attribute: with a duplicate name the later user wins, and
        // a user without the attribute is stored under the empty string.
        m_users[user.Name] = user;
      }
    }

    public SCUser GetUser(string name)
    {
      // Returns null for an unknown name.
      m_users.TryGetValue(name, out SCUser user);
      return user;
    }
  }
}
