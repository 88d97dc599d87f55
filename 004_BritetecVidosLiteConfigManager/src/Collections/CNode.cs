/*
 * A named node of a tree (the
 * device group tree, the tree editors' rows with their column texts), and CNodeTools, which gives
 * each node of a tree that has none a new GUID as ID.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Collections
{
  public class CNode
  {
    public string ID { get; set; }
    public string Name { get; set; }
    public List<CNode> ChildNodes { get; set; } = new List<CNode>();
    public CNode Parent { get; private set; }
    public object Tag { get; set; }
    public int ImageIndex { get; set; } = -1;
    public string ToolTipTextHeader { get; set; }
    public System.Drawing.Image ToolTipBodyImage { get; set; }

    /// <summary>Texts of the node's columns by column index (for the tree editors' column views).</summary>
    public SortedList<int, string> ColText { get; set; }

    public CNode()
    {
    }

    public CNode(string name)
    {
      Name = name;
    }

    public CNode(string name, string id)
    {
      Name = name;
      ID = id;
    }

    public CNode(string name, string id, object tag)
    {
      Name = name;
      ID = id;
      Tag = tag;
    }

    /// <summary>Position among the parent's children, -1 for a root.</summary>
    public int Index
    {
      get { return Parent == null ? -1 : Parent.ChildNodes.IndexOf(this); }
    }

    public void AddChild(CNode child)
    {
      child.Parent = this;
      ChildNodes.Add(child);
    }
  }

  public static class CNodeTools
  {
    public static void CheckCreateGUIDs(CNode node)
    {
      if (string.IsNullOrEmpty(node.ID))
        node.ID = Guid.NewGuid().ToString();
      if (node.ChildNodes != null)
        foreach (CNode child in node.ChildNodes)
          CheckCreateGUIDs(child);
    }
  }
}
