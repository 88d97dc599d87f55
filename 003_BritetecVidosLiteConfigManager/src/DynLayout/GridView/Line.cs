/*
 * Shows one device's configuration as a single row of a grid view: dynamic controls are built from
 * a config XML page, and each control's value and status are written into a cell of the row's tree
 * node. LoadValues calls CreateLine, which tears down the old controls and rebuilds the permitted
 * groups and their children, creating grid columns when needed, before the base class loads
 * values. Control change events, index-control events and finished tasks then refresh cells
 * through the static updateCell. On custom pages, GetPage builds a new page from copied config
 * groups, and controls that other controls depend on through attributes or scripts are created on
 * demand without columns. All Line instances share one static tab control, and CleanupAll detaches
 * events and drops every reference.
 */
using DevComponents.AdvTree;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.DynLayout.GridView
{
   /// <summary>
   /// Dynamic tab page whose controls have no forms of their own; their output goes to the grid
   /// cells described by CellInfo (the row's node plus a column index).
   /// </summary>
   public class Line : LogicDynTabPage
   {
      /// <summary>
      /// Grid row bound to this line; the constructor creates it, and CleanupAll clears its
      /// back-link and then this field.
      /// </summary>
      public GridRow Row = null;
      /// <summary>
      /// Tree node whose cells show the control values; it supplies the Sync object and the node
      /// for each CellInfo.
      /// </summary>
      public DBTreeListViewNode Node = null;
      internal GridViewTree m_gridView = null;
      internal LineResourceView m_resourceView = null;
      internal ConfigXml m_configXml = null;

      /// <summary>
      /// Index control currently linked to the grid's index; reads and writes in this class go
      /// under lock(this), and it is unsubscribed in Deactivate and CleanupAll.
      /// </summary>
      internal WebDynIndexTab m_indexTab = null;
      /// <summary>
      /// Shared by every Line: created from the first resource view passed to GetDynTabControl and
      /// reused as the base tab control afterwards.
      /// </summary>
      private static LogicDynTabControl m_dummy;
      /// <summary>
      /// Re-entrancy guard: creating a dependent control on a custom page reaches
      /// CreateDependendControls again through CreateDynControl, and this flag stops that nested
      /// pass.
      /// </summary>
      private bool suspendResolve;

      public override ConfigType ConfigType => ConfigType.Web;
      public override IResourceView IResourceView => m_resourceView;

      /// <summary>
      /// Custom pages are the ones GetPage assembles from copied groups; only they get lazy
      /// creation of dependent controls.
      /// </summary>
      private bool IsCustomPage => m_configXmlPage.PageGroup == CustomView.CustomName;

      /// <summary>
      /// Falls back to the global GUI synchronizing object when the line has no node; LoadValues
      /// only runs the base load when this is non-null.
      /// </summary>
      public override System.ComponentModel.ISynchronizeInvoke Sync
      {
         get
         {
            if (Node == null)
               return Settings.Settings.GuiThreadSynchronizingObject;
            return Node.TreeControl;
         }
      }

      /// <summary>
      /// First target device of the resource view, or null when there is no view or no device.
      /// </summary>
      public IDevice Device => IResourceView?.Targets.Devices.FirstOrDefault();

      /// <summary>
      /// Lazy match of each double-quoted substring, quotes included, e.g. the script text
      /// Get("Speed") yields "\"Speed\""; CreateDependendControls strips the quotes.
      /// </summary>
      private Regex regControlID = new Regex("\".*?\"");

      /// <summary>
      /// The base constructor runs before these assignments, so the shared tab control and GetPage
      /// are static and see only the arguments; the line also registers itself as its resource
      /// view's Line.
      /// </summary>
      private Line(DBTreeListViewNode node, LineResourceView resourceView, GridViewTree gridview, ConfigXml config) : base(GetDynTabControl(resourceView), GetPage(gridview, config, resourceView))
      {
         Node = node;
         Row = new GridRow(this);
         m_resourceView = resourceView;
         m_resourceView.Line = this;
         m_gridView = gridview;
         m_configXml = config;
      }

      /// <summary>
      /// Wraps the incoming resource in a LineResourceView bound to the system config of databaseID
      /// and to the given target.
      /// </summary>
      public Line(DBTreeListViewNode node, Controls.IResourceView resourceView, GridViewTree gridview, IIoTarget target, ConfigXml config, string databaseID) : this(node, new LineResourceView(resourceView.Resource, SystemConfigCollection.Get(databaseID), target), gridview, config)
      {
      }

      /// <summary>
      /// Walks the Parent chain to the root node and uses its Label, so every group under one root
      /// shares one translation context; a node without a parent uses its own label.
      /// </summary>
      private string GetTranslationContext(ConfigXmlNode element)
      {
         var x = element;
         while (x.Parent != null)
            x = x.Parent;
         return x?.Label ?? element.Label;
      }

      /// <summary>
      /// Once a task reports Finished, all cells are rewritten so values read or written by the
      /// task show in the row.
      /// </summary>
      protected override void TaskStateChanged(IIoTask task, TaskState state)
      {
         base.TaskStateChanged(task, state);

         if (state.HasFlag(TaskState.Finished))
         {
            UpdateGuiValues();
         }
      }

      /// <summary>
      /// Linear search over the tree's columns for a header whose Tag is a ColumnsDescriptor with
      /// the node's AbsoluteCID; returns null when no column matches.
      /// </summary>
      private ColumnsDescriptor GetColumn(ConfigXmlNode node)
      {
         foreach (var c in m_gridView.Tree.Columns)
         {
            if ((c as ColumnHeader)?.Tag is ColumnsDescriptor col)
               if (col?.AbsoluteCID == node?.AbsoluteCID)
                  return col;
         }

         return null;
      }

      /// <summary>
      /// Reuses a matching column, otherwise asks the grid view to create one for the node, passing
      /// its page's parent.
      /// </summary>
      private ColumnsDescriptor CreateColumn(ConfigXmlNode node)
      {
         var col = GetColumn(node);
         if (col != null)
            return col;
         col = m_gridView.CheckCreateColumn(node, node.Page.Parent);
         return col;
      }

      /// <summary>
      /// With create set, controls are rebuilt first, then unfrozen; the callback goes through the
      /// base load when Sync exists and is invoked directly otherwise.
      /// </summary>
      public void LoadValues(Action<LogicDynTabPage> afterLoaded = null, bool create = true)
      {
         if (create)
         {
            CreateLine();
         }

         Freeze(false);

         if (this.Sync != null)
         {
            base.LoadValues(afterLoaded);
            return;
         }

         afterLoaded?.Invoke(this);
      }

      /// <summary>
      /// Asks the user with an OK/Cancel box; returns false when OK is chosen and true for any
      /// other result.
      /// </summary>
      internal override bool RestartOfDevicesRequired()
      {
         var result = TopMostMessageBox.Show(InfoText.NeedReboot, InfoText.Information, System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Information);

         if (result != System.Windows.Forms.DialogResult.OK)
            return true;
         return false;
      }

      /// <summary>
      /// Each cell is blanked before its Cell is detached, because updateCell returns early once
      /// the Cell is null; later value changes then no longer touch the row.
      /// </summary>
      public override void Deactivate()
      {
         base.Deactivate();
         foreach (var c in DynControls.Controls)
         {
            updateCell(c, "");
            c.Info.Cell = null;
         }

         // The index control is unhooked under the same lock that IndexTabCreated and CleanupAll
         // use, so it is not swapped concurrently.
         lock (this)
         {
            if (m_indexTab != null)
            {
               m_indexTab.ValueMapChanged -= OnIndexTabValueMapChanged;
               m_indexTab = null;
            }
         }
      }

      /// <summary>
      /// When called off the UI thread, the call is queued with BeginInvoke and returns at once, so
      /// drawing may not yet be suspended on return; each call must pair with ResumeDrawing.
      /// </summary>
      public override void SuspendDrawing()
      {
         if (m_gridView.Tree.InvokeRequired)
         {
            m_gridView.Tree.BeginInvoke(new Action(SuspendDrawing));
            return;
         }

         m_gridView.Tree.ManagedBeginUpdate();
      }

      public override void ResumeDrawing()
      {
         if (m_gridView.Tree.InvokeRequired)
         {
            m_gridView.Tree.BeginInvoke(new Action(ResumeDrawing));
            return;
         }

         m_gridView.Tree.ManagedEndUpdate();
      }

      
      /// <summary>
      /// True when the base page reports changes or any control is changed and has no read/write
      /// error; changed controls with errors don't count.
      /// </summary>
      public bool ConatainsChanges()
      {
         bool containsChanges = this.ValuesChanged();
         if (containsChanges)
            return true;
         return DynControls.Controls.Any(d => d.IsValueChanged && !d.ReadWriteError);
      }


      /// <summary>
      /// Clears the changed flag on the items enumerated from DynControls itself and on its
      /// Controls collection.
      /// </summary>
      internal void ClearValChanged()
      {
         foreach (var c in DynControls)
            c.IsValueChanged = false;

         foreach (var d in this.DynControls.Controls)
            d.IsValueChanged = false;
      }

      internal void UpdateGuiValues()
      {
         foreach (var c in DynControls.Controls)
            updateCell(c);
      }

      /// <summary>
      /// Resets every control as well as its changed flag; cells are not refreshed here.
      /// </summary>
      internal void ClearChanged()
      {
         foreach (var c in DynControls.Controls)
         {
            if (c.IsValueChanged)
               c.IsValueChanged = false;
            c.Reset();
         }
      }

      /// <summary>
      /// Builds an empty group with the given identifiers and appends it to the page's group list.
      /// </summary>
      private static ConfigXmlGroup CreateGroup(ConfigXmlPage page, string absoluteCID, string CID, string ID)
      {
         var group = new ConfigXmlGroup();
         group.ID = ID;
         group.CID = CID;
         group.AbsoluteCID = absoluteCID;
         group.Page = page;
         page.ConfigXmlGroups.Add(group);
         return group;
      }

      /// <summary>
      /// Returns the page's first group with the same AbsoluteCID, so children from one parent
      /// share a group; a new group is marked showOnTargetMode=all.
      /// </summary>
      private static ConfigXmlGroup GetCreateGroup(ConfigXmlPage page, string absoluteCID, string cid, string id)
      {
         foreach (var g in page.ConfigXmlGroups)
         {
            if (g.AbsoluteCID == absoluteCID)
            {
               return g;
            }
         }

         var gr = CreateGroup(page, absoluteCID, cid, id);
         (gr.Attributes as AttributesClass).Add("showOnTargetMode", "all");
         return gr;
      }

      /// <summary>
      /// Teardown order: mark uninitialized, blank and detach cells, clear attribute and reference
      /// tables, then reset and freeze controls so resets don't reach cells (updateCell skips
      /// frozen controls) before disposing them.
      /// </summary>
      private void CreateLine()
      {
         m_initialized = false;
         Deactivate();
         m_controlAttributes.Clear();
         m_controlsReferences.Clear();

         lock (this)
         {
            if (m_indexTab != null)
            {
               m_indexTab.ValueMapChanged -= OnIndexTabValueMapChanged;
            }
         }

         foreach (var dc in DynControls.Controls)
         {
            dc.Reset();
            dc.Freeze(true);
         }

         Cleanup();
         DisposeControls();
         DynControls.Clear();

         // Without a config the line stays empty and m_initialized stays false.
         if (m_configXml == null)
            return;

         // The page is looked up again because the grid view's current page decides which page
         // this row shows.
         m_configXmlPage = GetPage(m_gridView, m_configXml, this.IResourceView);
         // Groups are built only on a permitted page and only when the group is permitted; child
         // controls only when at least one child passes the device-level permission check.
         if (DynLayoutTools.Permitted(m_configXmlPage.Attributes, IResourceView, DynLayoutTools.PermmitedLevels.Page))
            foreach (var groupBox in m_configXmlPage.ConfigXmlGroups)
            {
               if (DynLayoutTools.Permitted(groupBox.Attributes, m_resourceView, DynLayoutTools.PermmitedLevels.Other))
               {
                  var ctrl = CreateGroup(groupBox, false);           
                  if (groupBox.ConfigXmlChildNodes.Any(c => DynLayoutTools.Permitted(c.Attributes, m_resourceView.Devices, m_resourceView, DynLayoutTools.PermmitedLevels.Other, ctrl)))
                  {
                     if (ctrl != null)
                        CreateChildControls(groupBox, ctrl);
                  }
               }
            }
         // References between controls are resolved only after every control of the page exists.
         ResolveControlReferences();
         m_initialized = true;
      }

      /// <summary>
      /// Creates permitted children of a node and recurses into nested groups, except factory
      /// controls, which build their own children through Factory("default").
      /// </summary>
      private void CreateChildControls(ConfigXmlNode node, IDynControlGroup parent)
      { 
         if (node == null)
            return;

         foreach (var c in node.ConfigXmlChildNodes)
         {
            if (CheckIfCanCreateControl(c, parent) == Create.Allowed)
            {
               var ctrl = CreateControl(c, parent, createColumn: true);
               if (ctrl != null)
               { 
                  if (!(ctrl is IDynControlFactory) && ctrl is IDynControlGroup)
                     if (c.ConfigXmlChildNodes != null && c.ConfigXmlChildNodes.Count > 0)
                        CreateChildControls(c, ctrl as IDynControlGroup);
               }
            }
         }
      }

      protected override void CreateControls(IDynControlGroup idcGroupBox, ConfigXmlNode group)
      {
         // create ChildNodes
         CreateChildControls(group, idcGroupBox);
      }

      /// <summary>
      /// Returns the control already registered for the element's AbsoluteCID, otherwise creates
      /// it, adding a grid column if createColumn is set.
      /// </summary>
      internal IDynControl CreateControl(ConfigXmlNode element, IDynControlGroup group, bool createColumn = false)
      {
         bool dragDropEnabled = false;

         var column = GetColumn(element);

         var ctrl = DynControls.GetByAbsoluteCID(element.AbsoluteCID);

         if (ctrl == null)
            return CreateDynControl(element, group, ref dragDropEnabled, createColumn: createColumn);
         else
            return ctrl;
      }

      /// <summary>
      /// Routes the base class's control creation through CreateControlInternal so a column is
      /// added; createChildControls is not passed on.
      /// </summary>
      public override IDynControl CreateControl(ConfigXmlNode element, IDynControlGroup groupBox, ref bool dragDropEnabled, bool createChildControls = false)
      {
         // Add column!
         return CreateControlInternal(element, groupBox, ref dragDropEnabled);
      }


      /// <summary>
      /// Returns null while the grid has no tree; addColumn is false for dependent controls, which
      /// must exist for scripts and references but get no column.
      /// </summary>
      private IDynControl CreateControlInternal(ConfigXmlNode element, IDynControlGroup groupBox, ref bool dragDropEnabled, bool addColumn = true)
      {
         dragDropEnabled = false;

         if (m_gridView.Tree == null)
            return null;
         return CreateControl(element, groupBox, addColumn);
      }


      /// <summary>
      /// Returns null for an already registered CID, a control that is not allowed, an element
      /// without a "control" attribute, or a factory that returns nothing.
      /// </summary>
      private IDynControl CreateDynControl(ConfigXmlNode element, IDynControlGroup groupBox, ref bool dragDropEnabled, bool createChildControls = false, bool createColumn = false)
      {
         if (DynControls.Contains(element.AbsoluteCID))
            return null;

         var create = CheckIfCanCreateControl(element, groupBox);
         if (create == Create.NotAllowed)
            return null;


         lock (m_lock)
         {
            string controlName = null;
            if (!element.Attributes.TryGetValue("control", out controlName))
               return null;
            IDynControl idynControl = DynControlFactory.Create(element, this, groupBox);
            if (idynControl == null)
               return null;
            // An index control is hooked to the grid index before its column and cell are set up.
            if (idynControl is WebDynIndexTab)
            {
               IndexTabCreated(idynControl as WebDynIndexTab);
            }

            
            // Sometimes (Ethernet) there is a control, but the column is missing,
            // as webconfig expects a special count device of columns!
            var column = GetColumn(element);

            int index = -1;

            if (column == null && createColumn)
               column = CreateColumn(element);

            if (column != null)
               index = column.Index;

            // Only controls with a value string get a cell; the column index stays -1 when no
            // column exists or may be created.
            if (idynControl.ClassInfo.Properties.HasFlag(DCProperties.ValueString))
            {
               idynControl.changed += OnControlChanged;
               idynControl.Info.Cell = new CellInfo(this.Node, index);
            }

            // Control is initialized, wired and registered before any children or dependents are
            // created, so they can find it by CID.
            FinishControlInit(element, idynControl, groupBox, ref dragDropEnabled, Create.NotAllowed);
            ConnectEvents(idynControl);
            DynControls.Add(idynControl);

            // Index selection changes rewrite the index control's own cell.
            if (idynControl is WebDynIndexTab)
            {
               
               var x = idynControl as IDynIndexControl;
               x.indexValueChanged += (IDynControl c, ValueChangedAction a, System.ComponentModel.CancelEventArgs arg) =>
               {
                  updateCell(c);
               };
            }

            if (createChildControls)
               if (idynControl is IDynControlGroup)
                  if (element.ConfigXmlChildNodes != null && element.ConfigXmlChildNodes.Count > 0)
                     if (!(idynControl is IDynControlFactory))
                     {
                        foreach (var c in element.ConfigXmlChildNodes)
                           CreateControl(c, idynControl as IDynControlGroup, ref dragDropEnabled, createChildControls: createChildControls);
                     }

            (idynControl as IDynControlFactory)?.Factory("default");

            if (IsCustomPage)
               CreateDependendControls(idynControl, element);

            return idynControl;
         }
      }

      /// <summary>
      /// Collects CIDs from three sources and creates a control for each: attribute values starting
      /// with "cm:", attributes whose key starts with additionalID (tried as written and with a
      /// "../" prefix), and quoted names in any script on the page.
      /// </summary>
      private void CreateDependendControls(IDynControl control, ConfigXmlNode element)
      {
         if (suspendResolve)
            return;
         suspendResolve = true;
         var atr = new AttributesClass(element.Attributes);

         // CIDs that resolve to no permitted config element are dropped in CreateDependentControl.
         foreach (var a in element.Attributes)
         {
            if (a.Value.StartsWith("cm:"))
            {
               string cid = ControlManagerTools.GetCmAbsoluteCID(element.AbsoluteCID, a.Value, element.CID);

               CreateDependentControl(cid);
            }

            if (a.Key.StartsWith("additionalID"))
            {
               var cid = control.Info.ToAbsoluteCID(a.Value);
               CreateDependentControl(cid);
               cid = control.Info.ToAbsoluteCID("../" + a.Value);
               CreateDependentControl(cid);
            }
         }

         // Script
         foreach (var s in GetScriptsOnPage(GetConfigXmlElement(control.Info.AbsoluteCID)))
         {
            // Each match is trimmed of its surrounding quotes, e.g. "\"Speed\"" becomes Speed; the
            // length checks keep a lone quote as it is.
            var controlNames = regControlID.Matches(s.Item2);
            foreach (Match controlname in controlNames)
            {
               var trimmedControlname = controlname.Value;
               if (trimmedControlname.StartsWith("\"") && trimmedControlname.Length > 1)
                  trimmedControlname = trimmedControlname.Substring(1);
               if (trimmedControlname.EndsWith("\"") && trimmedControlname.Length > 1)
                  trimmedControlname = trimmedControlname.Substring(0, trimmedControlname.Length - 1);
               // Each name is resolved against the CID of the script's owner, once with "../" and
               // once as written.
               var cid = DynControlInstanceInfo.ToAbsoluteCID(s.Item1, "../" + trimmedControlname);
               CreateDependentControl(cid);
               cid = DynControlInstanceInfo.ToAbsoluteCID(s.Item1, trimmedControlname);
               CreateDependentControl(cid);
            }

         }
         suspendResolve = false;
      }

      /// <summary>
      /// Uses the node itself when it is a group, else its parent; returns null when neither is a
      /// group or the group is not permitted, and otherwise the existing or newly created group
      /// control without children.
      /// </summary>
      private IDynControlGroup GetCreateControlGroup(ConfigXmlNode node)
      {
         {
            var group = node as ConfigXmlGroup;
            if (group == null)
               group = node.Parent as ConfigXmlGroup;
            if (group == null)
               return null;

            if (!DynLayoutTools.Permitted(group.Attributes, m_resourceView, DynLayoutTools.PermmitedLevels.Other))
               return null;

            var ctrlGroup = CreateGroup(group, false);
            return ctrlGroup;
         }
      }

      /// <summary>
      /// Creates the control for a CID without a grid column; unknown or unpermitted CIDs are
      /// ignored.
      /// </summary>
      private void CreateDependentControl(string absoluteCID)
      {
         var node = GetConfigXmlElement(absoluteCID);
         bool dragdrop = false;
         if (node != null)
         {
            var parentGroup = GetCreateControlGroup(node);
            if (parentGroup != null)
            {
               CreateControlInternal(node, parentGroup, ref dragdrop, false);
            }
         }

      }

      /// <summary>
      /// Groups with no child nodes and no script source produce no control.
      /// </summary>
      public override IDynControlGroup CreateGroup(ConfigXmlNode group, bool withControls)
      {
         if (group.ConfigXmlChildNodes.Count == 0)
            if (group.ConfigXmlCsSrc == null || group.ConfigXmlCsSrc.Count == 0)
               return null;

         // On a custom page, the config's own permitted element replaces the copied group node
         // when one exists for the CID.
         if (IsCustomPage)
         {
            var xml = GetConfigXmlElement(group.AbsoluteCID);
            if (xml != null)
               group = xml;
         }

         // This class's override always sets canAdd to true, so the group is registered and its
         // visibility set from its attributes.
         var gb = CreateGroupDynControl(group, out var canAdd);
         if (canAdd)
         {
            gb.Visible = DynLayoutTools.Visible(group.Attributes, this.IResourceView);
            DynControls.Add(gb);

            if (withControls)
            {
               this.CreateControls(gb, group);
            }

         }

         return gb;

      }

      /// <summary>
      /// Returns the group control already registered for the CID; otherwise the factory creates
      /// one with no parent, its layout suspended and its translation context taken from the root
      /// node's label.
      /// </summary>
      protected override IDynControlGroup CreateGroupDynControl(ConfigXmlNode groupXML, out bool canAdd)
      {
         canAdd = true;
         var gb = DynControls.GetControlGroup(groupXML.AbsoluteCID);

         if (gb != null)
            return gb;

         gb = DynControlFactory.Create(groupXML, this, null) as IDynControlGroup;
         gb.Control?.SuspendLayout();

         gb.Info.TranslationContext = GetTranslationContext(groupXML);
         return gb;
      }

    
      /// <summary>
      /// A control that already has a forms Control is returned as is; otherwise a Forms-type clone
      /// replaces it: events move to the clone, runtime attributes are copied, and the cell link
      /// moves so only the clone updates the cell.
      /// </summary>
      internal IDynControl CloneFormsControl(IDynControl source)
      {
         if (source.Control != null)
            return source;

         // disconnect events
         source.changed -= OnControlChanged;
         DisconnectEvents(source);

         var sourceCellInfo = source.Info.Cell;
         IDynControl forms = source.Clone(ConfigType.Forms, source.Info.ConfigXmlNode.Attributes);

         foreach (var c in source.Info.RuntimeAttributes)
            forms.SetAttribute(c.Key, c.Value);

         source.Info.Cell = null;
         forms.Info.Cell = sourceCellInfo;
         forms.changed += OnControlChanged;

         // References that pointed at the source are deregistered, retargeted to the clone,
         // collected per reference key, and only those are resolved again.
         var dict = new Dictionary<ReferenceInfo, List<Reference>>();
         foreach (var c in m_controlsReferences)
         {
            var list = c.Value.Where(v => v.Control == source);
            if (list.Count() != 0)
            {
               DeregisterControl(c.Key.Name, list.ToList(), source);
               foreach (var l in list)
               {
                  l.Control = forms;
                  if (!dict.ContainsKey(c.Key))
                     dict.Add(c.Key, new List<Reference>());
                  dict[c.Key].Add(l);
               }
            }
         }
         DynControls.Add(forms);

         ResolveControlReferences(dict);
         ConnectEvents(forms);
         return forms;
      }

      /// <summary>
      /// Lazily creates the shared tab control; later calls ignore their resourceView argument.
      /// </summary>
      static IDynTabControl GetDynTabControl(IResourceView resourceView)
      {
         if (m_dummy == null)
            m_dummy = new LogicDynTabControl(resourceView, resourceView.IConfigView);
         return m_dummy;
      }

      /// <summary>
      /// On a custom page, a CID the base class cannot find is created on demand in its group,
      /// without a column.
      /// </summary>
      protected override IDynControl GetControlByCID(string cid, bool resolved = false)
      {
         {
            var dc = base.GetControlByCID(cid, resolved);
            if (dc == null && IsCustomPage)
            {
               var node = GetConfigXmlElement(cid);
               if (node != null)
               {
                  var parentGroup = GetCreateControlGroup(node);
                  if (parentGroup != null)
                  {
                     bool create = false;
                     dc = CreateControlInternal(node, parentGroup, ref create, false);
                  }
               }
            }
            return dc;
         }
      }

      /// <summary>
      /// Lazily yields (owner CID, source code) for each script on the element's page groups and
      /// their direct children; deeper descendants are not visited, and a null element yields
      /// nothing.
      /// </summary>
      private IEnumerable<Tuple<string, string>> GetScriptsOnPage(ConfigXmlNode element)
      {
         if (element == null)
            yield break;

         foreach (var group in element.Page.ConfigXmlGroups)
         {
            if (group.ConfigXmlCsSrc != null)
            {
               foreach (var method in group.ConfigXmlCsSrc)
               {
                  yield return new Tuple<string, string>(group.AbsoluteCID, method.Value.SourceCode);
               }
            }

            foreach (var node in group.ConfigXmlChildNodes)
            {
               if (node.ConfigXmlCsSrc != null)
               {
                  foreach (var method in node.ConfigXmlCsSrc)
                  {
                     yield return new Tuple<string, string>(node.AbsoluteCID, method.Value.SourceCode);
                  }

               }
            }

         }
      }

      /// <summary>
      /// Static because it runs in the constructor's base call; a missing grid page gives an empty
      /// page, a config page with the same CID is reused, and a non-custom page that is not found
      /// also gives an empty page.
      /// </summary>
      static ConfigXmlPage GetPage(GridViewTree gridView, ConfigXml config, IResourceView resourceView)
      {
         ConfigXmlPage page = null;
         if (gridView == null || gridView.CurrentPage == null)
         {
            return new ConfigXmlPage(config);
         }

         page = config.ConfigXmlPages.FirstOrDefault(p => p.AbsoluteCID == gridView.CurrentPage.AbsoluteCID);
         if (page != null)
            return page;

         var source = gridView.CurrentPage;
         page = new ConfigXmlPage(config);
         if (source.PageGroup != CustomView.CustomName)
            return page;

         // A custom page is rebuilt: source groups found in the config are copied when permitted;
         // others are treated as compound controls whose children are copied under groups keyed by
         // their config parent's CID.
         page.Name = source.Name;
         page.PageGroup = CustomView.CustomName;

         if (source != null)
         {
            page.AbsoluteCID = source.AbsoluteCID;
            page.ID = source.ID;
            (page.Attributes as AttributesClass).Add("showOnTargetMode", "all");

            foreach (var cgroup in source.ConfigXmlGroups)
            {
               var lst = config.GetElement(cgroup.AbsoluteCID);
               if (lst.Count == 0)
               {
                  // Compound control
                  foreach (var g in cgroup.ConfigXmlChildNodes)
                  {
                     var elements = config.GetElement(g.AbsoluteCID);
                     foreach (var ele in elements)
                     {
                        if (ele.Parent != null)
                        {
                           var gr = GetCreateGroup(page, ele.Parent.AbsoluteCID, ele.Parent.CID, ele.Parent.ID);
                           if (ele is ConfigXmlElement)
                           {
                              var ce = ConfigXmlNode.Construct(ele as ConfigXmlElement, true) as ConfigXmlElement;
                              ce.Parent = gr;
                              ce.Page = page;
                              gr.ConfigXmlChildNodes.Add(ce);
                           }
                           else if (ele is ConfigXmlGroup)
                           {
                              var cg = ConfigXmlNode.Construct(ele as ConfigXmlGroup, true) as ConfigXmlGroup;
                              cg.Parent = gr;
                              cg.Page = page;
                              gr.ConfigXmlChildNodes.Add(cg);
                           }
                        }
                     }
                  }
                  continue;
               }

               foreach (var gp in lst.Where(i => (i is ConfigXmlGroup) && DynLayoutTools.Permitted(i.Attributes, resourceView, DynLayoutTools.PermmitedLevels.Other)))
               {
                  var c = ConfigXmlNode.Construct(gp as ConfigXmlGroup, true) as ConfigXmlGroup;
                  c.Page = page;
                  page.ConfigXmlGroups.Add(c);
               }
            }
         }
         return page;
      }

      /// <summary>
      /// Returns the first element with this CID that passes the device permission check of the
      /// current resource view, or null.
      /// </summary>
      public ConfigXmlNode GetConfigXmlElement(string absoluteCID)
      {
         var nodes = m_configXml.GetElement(absoluteCID);
         if (IResourceView != null)
            nodes = nodes.Where(control => DynLayoutTools.Permitted(control.Attributes, IResourceView.Targets.Devices.ToArrayList(), IResourceView, DynLayoutTools.PermmitedLevels.Other)).ToList();
         return nodes.FirstOrDefault();
      }

      /// <summary>
      /// Name of the first target device, or an empty string when there is no view or device.
      /// </summary>
      public string GetDeviceName()
      {
         return (IResourceView != null) ? IResourceView.Targets.Devices.FirstOrDefault()?.Name ?? string.Empty : string.Empty;
      }

      /// <summary>
      /// Uses the first device's URL ID, else the device of the first camera; an empty string when
      /// neither exists.
      /// </summary>
      public string GetDeviceID()
      {
         if (IResourceView != null)
         {
            var dev = IResourceView.Targets.Devices.FirstOrDefault();
            if (dev != null)
               return dev.URL.ID ?? "";
            var cam = IResourceView.Targets.Cameras.FirstOrDefault();
            if (cam != null && cam.Device != null)
               return cam.Device.URL.ID;
         }
         return "";
      }

      /// <summary>
      /// In video-input mode with cameras, the first camera's ID is appended, e.g. device "D1" and
      /// camera "3" give "D1_3"; IResourceView is dereferenced without a null check.
      /// </summary>
      public string GetLineID()
      {
         var deviceID = GetDeviceID();
         if (IResourceView.Targets.SelectionMode == TargetMode.VideoInputs &&
             IResourceView.Targets.Cameras.Count() > 0)
         {
            deviceID += "_" + IResourceView.Targets.Cameras.FirstOrDefault().ID;
         }
         return deviceID;
      }


      /// <summary>
      /// Prepended to every cell text, including blanked cells.
      /// </summary>
      public static string Prefix = "   ";
      static Random rnd = new Random();


      /// <summary>
      /// Static so any control can write its own cell; frozen controls and controls without a node,
      /// tree control or column are skipped, and a null text means the control's GuiValue.
      /// </summary>
      public static void updateCell(IDynControl DynControl, string text = null)
      {
         DBTreeListViewNode node = DynControl.Info.Cell?.Node;
         var columnIndex = DynControl.Info.Cell?.Column;
         if (DynControl.State == ControlState.Freeze) return;

         if (node == null || node.TreeControl == null) return;
         if (columnIndex == null)
            return;
         if (text == null)
            text = DynControl.GuiValue;

         var stateinfo = DynControl.Status;

         var cell = node.GetCellInfo(columnIndex.Value);

         if (cell != null)
         {
            bool enabled = !DynControl.AlwaysDisabled;
            var statusCategory = stateinfo.Category;
            var statusToolTip = stateinfo.Details;
            // Invisible controls, or a main window without a grid view, give a disabled empty
            // cell.
            if (DynControl.Visible == false || !GlobalState.Instance.MainWindow.TryGetGridView(out var gridView))
            {
               enabled = false;
               text = string.Empty;
            }
            else if (DynControl.StatusMessages != null)
            {
               // Categories of all status messages are OR'ed into the base category; Error
               // disables the cell and shows the status message instead of the value.
               var messageCategories = DynControl.StatusMessages.Select(m => m.Category).ToList();
               messageCategories.ForEach(c => statusCategory |= c);

               if (statusCategory.HasFlag(ControlStatus.Error))
               {
                  enabled = false;
                  text = stateinfo.Message;
               }
               else if (statusCategory != ControlStatus.None)
               {
                  // For non-error statuses, the tooltip joins each message's Details (or its
                  // Message when Details is empty) with CRLF, skipping empty entries.
                  statusToolTip = String.Join("\r\n", DynControl.StatusMessages.Select(s => string.IsNullOrEmpty(s.Details) ? s.Message : s.Details).Where(s => !String.IsNullOrEmpty(s)));
               }
            }

            // Falls back to the status message when no tooltip text was gathered.
            if (String.IsNullOrEmpty(statusToolTip))
               statusToolTip = stateinfo.Message;
            cell.Text = Prefix + text;
            cell.Enabled = enabled;
            cell.ToolTip = statusToolTip;
            cell.MessageType = statusCategory;
            // A cell is marked changed when its value changed or the control is highlighted.
            cell.Changed = (DynControl.IsValueChanged || ((DynControl.Info.Flags & ControlFlags.Highlight) == ControlFlags.Highlight));
         }
      }

      private void OnControlChanged(IDynControl idc, ControlState oldState)
      {
         updateCell(idc);
      }


      /// <summary>
      /// Clears the highlight flag on every control and rewrites every cell.
      /// </summary>
      private void UnHighlightDynControls(params string[] cids)
      {
         foreach (var d in DynControls.Controls)
         {
            d.Info.Flags &= ~ControlFlags.Highlight;

            updateCell(d);
         }
      }

      /// <summary>
      /// Null or empty cids clear all highlights; otherwise the listed controls found are
      /// highlighted and earlier highlights stay set.
      /// </summary>
      public void HighlightDynControls(HighlightMode mode, params string[] cids)
      {
         if (cids == null || cids.Length == 0)
         {
            UnHighlightDynControls(Array.Empty<string>());
            return;
         }

         foreach (var cid in cids)
         {
            var ctrl = DynControls.GetByAbsoluteCID(cid);
            if (ctrl != null)
            {
               ctrl.Info.Flags |= ControlFlags.Highlight;
               updateCell(ctrl);
            }
         }
      }

      /// <summary>
      /// Points each control at the column with its CID in this row; controls without a matching
      /// column keep their previous Cell.
      /// </summary>
      internal void LinkToColumns()
      {
         foreach (var dc in DynControls.Controls)
         {
            foreach (var c in m_gridView.Tree.Columns)
            {
               if ((c as ColumnHeader)?.Tag is ColumnsDescriptor col)
               {
                  if (col?.AbsoluteCID == dc.Info.AbsoluteCID)
                  {
                     dc.Info.Cell = new CellInfo(this.Node, col.Index);

                  }
               }

            }
         }
      }


      /// <summary>
      /// Ignored while frozen; otherwise the grid's index is applied again and the grid refreshes
      /// its index tab.
      /// </summary>
      internal void OnIndexTabValueMapChanged(ValueMap oldMap, ValueMap newMap)
      {
         if (m_freeze)
            return;
         SetIndex();
         m_gridView?.m_gridView?.UpdateIndexTab();
      }


      /// <summary>
      /// An empty grid index leaves the index control unchanged; m_indexTab must be set.
      /// </summary>
      private void SetIndex()
      {
         var index = m_gridView.m_gridView.IdIndex;
         if (!string.IsNullOrEmpty(index))
         {
            m_indexTab.ValueString = index;
         }
      }


      /// <summary>
      /// Handlers are removed before being added, so repeated calls leave exactly one subscription
      /// on the index control and on the grid.
      /// </summary>
      private void IndexTabCreated(WebDynIndexTab indexTab)
      {
         if (indexTab == null)
            return;

         m_gridView?.m_gridView?.UpdateIndexTab();
         indexTab.ValueMapChanged -= OnIndexTabValueMapChanged;
         indexTab.ValueMapChanged += OnIndexTabValueMapChanged;
         lock (this)
         {
            m_indexTab = indexTab;
            SetIndex();
         }

         m_gridView.IndexChanged -= onIndexChanged;
         m_gridView.IndexChanged += onIndexChanged;

      }

      /// <summary>
      /// Reads the field once so a concurrent null-out cannot take effect between the check and the
      /// write.
      /// </summary>
      private void onIndexChanged(string index)
      {
         var indexTab = m_indexTab;
         if (m_freeze || indexTab == null)
            return;
         indexTab.ValueString = index;
      }

      /// <summary>
      /// Runs under m_lock so no control is created during teardown; events and the two-way links
      /// to resource view and row are broken first, and fields are dropped only after deactivation
      /// and disposal.
      /// </summary>
      internal void CleanupAll()
      {
         lock (m_lock)
         {
            m_shutdown = true;
            if (m_gridView != null)
               m_gridView.IndexChanged -= onIndexChanged;

            lock (this)
            {
               if (m_indexTab != null)
               {
                  m_indexTab.ValueMapChanged -= OnIndexTabValueMapChanged;
                  m_indexTab = null;
               }
            }

            if (m_resourceView!= null)
               m_resourceView.Line = null;

            if (Row != null)
               Row.Line = null;
            Deactivate();
            Cleanup();
            DisconnectEvents();

            DisposeControls();
            m_controlAttributes.Clear();
            m_controlsReferences.Clear();

            Row = null;
            Node = null;
            m_resourceView = null;
            m_gridView = null;
            m_configXml = null;
         }
      }
   }

}
