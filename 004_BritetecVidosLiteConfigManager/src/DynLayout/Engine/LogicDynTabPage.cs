/*
 * One configuration page without
 * its GUI. It builds the page's controls from the layout (groups first, then their elements;
 * nodes that DynLayoutTools.Permitted refuses are left out, nodes that DynLayoutTools.Visible
 * refuses are created hidden), registers the slaves of control managers, runs the hook scripts
 * of the page's library, loads the values of all controls and saves the changed ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Resources;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class LogicDynTabPage : IDynParentControl
    {
        public enum Create
        {
            Allowed,
            NotAllowed
        }

        protected readonly IDynTabControl m_dynTabControl;
        protected ConfigXmlPage m_configXmlPage;
        protected readonly DynControlList m_dynControls = new DynControlList();
        protected readonly Dictionary<IDynControl, Attributes> m_controlAttributes = new Dictionary<IDynControl, Attributes>();
        /// <summary>The "cm:" references of the page's controls, by the control manager key they name.</summary>
        protected readonly Dictionary<ReferenceInfo, List<Reference>> m_controlsReferences = new Dictionary<ReferenceInfo, List<Reference>>();
        protected readonly object m_lock = new object();
        protected bool m_freeze;
        protected bool m_initialized;
        protected bool m_shutdown;
        public bool m_alwaysDisabled;
        private int m_pendingLoads;
        private int m_pendingSaves;
        private Action<LogicDynTabPage> m_loadDone;
        private bool m_saveSuccess;

        public LogicDynTabPage(IDynTabControl dynTabControl, ConfigXmlPage configXmlPage)
        {
            m_dynTabControl = dynTabControl;
            m_configXmlPage = configXmlPage;
        }

        public static string tr(string context, string text)
        {
            return DynLayoutTools.tr(context, text);
        }

        /// <summary>The texts of the page's questions and messages.</summary>
        public static class InfoText
        {
            public static string NeedReboot { get { return tr("LogicDynTabPage", "The devices restart to apply the changes."); } }
            public static string Information { get { return tr("LogicDynTabPage", "Information"); } }
            public static string Warning { get { return tr("LogicDynTabPage", "Warning"); } }
            public static string UnsavedChanges { get { return tr("LogicDynTabPage", "There are unsaved changes."); } }
            public static string DoYouWantToSave { get { return tr("LogicDynTabPage", "Do you want to save the changes?"); } }
        }

        #region Properties
        public IDynTabControl DynTabControl { get { return m_dynTabControl; } }
        public virtual IResourceView IResourceView { get { return m_dynTabControl?.ResourceView; } }
        public ConfigXmlPage ConfigXmlPage { get { return m_configXmlPage; } }
        public virtual ConfigType ConfigType { get { return ConfigType.Forms; } }
        public virtual ISynchronizeInvoke Sync { get { return m_dynTabControl?.Sync; } }
        public DynControlList DynControls { get { return m_dynControls; } }
        public List<string> IoErrors { get; } = new List<string>();
        public PageState State { get; protected set; } = PageState.NotLoaded;
        public uint SessionID { get; set; }
        public bool ButtonSetEnabled { get; set; }

        public bool ValuesChanged()
        {
            return m_dynControls.Any(c => c.IsValueChanged);
        }

        /// <summary>True when every changed value is valid; else err names the controls holding invalid values.</summary>
        public bool ValuesValid(out string err)
        {
            var invalid = m_dynControls.Where(c => c.IsValueChanged && !c.IsValidData()).ToList();
            err = invalid.Count == 0 ? null
                : tr("LogicDynTabPage", "Invalid values:") + " " + string.Join(", ", invalid.Select(c => string.IsNullOrEmpty(c.Info.Label) ? c.Info.ID : c.Info.Label));
            return invalid.Count == 0;
        }
        #endregion

        #region Build
        /// <summary>Builds all groups (and their controls) of the page and runs its OnLoad scripts.</summary>
        public virtual void CreatePage()
        {
            m_initialized = false;
            foreach (ConfigXmlGroup group in m_configXmlPage.ConfigXmlGroups)
                CreateGroup(group, true);
            FinishControlInit();
        }

        public virtual IDynControlGroup CreateGroup(ConfigXmlNode node, bool withControls)
        {
            if (CheckIfCanCreateControl(node, null) == Create.NotAllowed) return null;
            bool created;
            var group = CreateGroupDynControl(node, out created);
            if (group != null && withControls) CreateControls(group, node);
            return group;
        }

        protected virtual IDynControlGroup CreateGroupDynControl(ConfigXmlNode node, out bool created)
        {
            var ctrl = DynControlFactory.Create(node, this, null, ConfigType) as IDynControlGroup;
            created = ctrl != null;
            bool dragDropEnabled = false;
            if (created) FinishControlInit(node, ctrl, null, ref dragDropEnabled, Create.Allowed);
            return ctrl;
        }

        protected virtual void CreateControls(IDynControlGroup group, ConfigXmlNode node)
        {
            foreach (ConfigXmlNode child in node.ConfigXmlChildNodes)
            {
                // the "*" children of a group box with a value map are the template of its rows (SetRows)
                if (group is DynGroupBox && node.Attributes.ContainsKey("valuemap") && child.CID.Contains("*")) continue;
                bool created = false;
                CreateControl(child, group, ref created, true);
            }
        }

        /// <summary>
        /// The rows of a group box whose layout holds "*" children: one copy of those children per entry of the value
        /// map, "*" in their CIDs and ids replaced by the entry's value (DynControlFactory.Resolve), a row without a
        /// label of its own titled with the entry's text. The rows made before are removed; gives the controls made.
        /// </summary>
        public virtual List<IDynControl> SetRows(IDynControlGroup group, List<IDynControl> rows, ValueMap valueMap)
        {
            RemoveControls(rows);
            var node = group.Info.ConfigXmlNode;
            int first = m_dynControls.Count;
            for (int index = 0; index < valueMap.Count; index++)
            {
                foreach (ConfigXmlNode template in node.ConfigXmlChildNodes.Where(c => c.CID.Contains("*")))
                {
                    var row = template is ConfigXmlGroup g ? new ConfigXmlGroup(g, true) : (ConfigXmlNode)new ConfigXmlElement((ConfigXmlElement)template, true);
                    DynControlFactory.Resolve(node.AbsoluteCID, row, valueMap[index], index, "label");
                    if (string.IsNullOrEmpty(row.Label)) row.Label = valueMap[index].DisplayString;
                    bool created = false;
                    CreateControl(row, group, ref created, true);
                }
            }
            var made = m_dynControls.Skip(first).ToList();
            ResolveControlReferences(m_controlsReferences.ToDictionary(r => r.Key, r => r.Value.Where(c => made.Contains(c.Control)).ToList()));
            foreach (var c in made) ConnectEvents(c);
            return made;
        }

        /// <summary>Takes the controls out of the page and their control manager and disposes them.</summary>
        public void RemoveControls(IEnumerable<IDynControl> controls)
        {
            foreach (var c in controls)
            {
                DisconnectEvents(c);
                DeregisterControl(c);
                foreach (var references in m_controlsReferences.Values) references.RemoveAll(r => r.Control == c);
                m_dynControls.Remove(c);
                m_controlAttributes.Remove(c);
                c.Dispose();
            }
        }

        public virtual IDynControl CreateControl(ConfigXmlNode node, IDynControlGroup group, ref bool created, bool withChildren)
        {
            created = false;
            if (CheckIfCanCreateControl(node, group) == Create.NotAllowed) return null;
            var ctrl = DynControlFactory.Create(node, this, group, ConfigType);
            if (ctrl == null) return null;
            created = true;
            bool dragDropEnabled = false;
            FinishControlInit(node, ctrl, group, ref dragDropEnabled, Create.Allowed);
            if (withChildren && ctrl is IDynControlGroup childGroup && node.ConfigXmlChildNodes.Count > 0)
                CreateControls(childGroup, node);
            return ctrl;
        }

        public virtual Create CheckIfCanCreateControl(ConfigXmlNode node, IDynControlGroup parent)
        {
            var rv = IResourceView;
            if (rv == null) return Create.Allowed;
            var devices = new System.Collections.ArrayList((rv.Targets?.Devices ?? Enumerable.Empty<Resources.Devices.IDevice>()).ToList());
            return DynLayoutTools.Permitted(node.Attributes, devices, rv, DynLayoutTools.PermmitedLevels.Other, parent)
                ? Create.Allowed : Create.NotAllowed;
        }

        /// <summary>
        /// Takes a created control into the page: its attributes, its "cm:" references (its id and
        /// attributes naming a control manager key), visibility and lock. addToPage Allowed also
        /// adds it to DynControls (the grid view's line adds its controls itself).
        /// </summary>
        protected virtual void FinishControlInit(ConfigXmlNode element, IDynControl ctrl, IDynControlGroup group, ref bool dragDropEnabled, Create addToPage)
        {
            lock (m_lock)
            {
                if (addToPage == Create.Allowed) m_dynControls.Add(ctrl);
                m_controlAttributes[ctrl] = element.Attributes;
                if (ControlManagerTools.IsCmID(ctrl.Info.ID))
                    AddReference(ControlManagerTools.GetTarget(ctrl.Info.ID), ctrl, null);
                foreach (var a in element.Attributes)
                {
                    if (a.Key != "id" && ControlManagerTools.IsCmID(a.Value) && !a.Value.StartsWith("cm::"))
                        AddReference(ControlManagerTools.GetTarget(a.Value), ctrl, a.Key);
                }
            }
            if (IResourceView != null && !DynLayoutTools.Visible(element.Attributes, IResourceView))
                ctrl.Visible = false;
            if (m_alwaysDisabled) ctrl.AlwaysDisabled = true;
        }

        private void AddReference(string key, IDynControl ctrl, string attributeName)
        {
            var info = new ReferenceInfo(key);
            List<Reference> list;
            if (!m_controlsReferences.TryGetValue(info, out list))
                m_controlsReferences[info] = list = new List<Reference>();
            list.Add(new Reference(ctrl, attributeName));
        }

        /// <summary>Registers every "cm:" id and "cm:" attribute with the nearest control manager above.</summary>
        public virtual void ResolveControlReferences()
        {
            ResolveControlReferences(m_controlsReferences);
        }

        public virtual void ResolveControlReferences(Dictionary<ReferenceInfo, List<Reference>> references)
        {
            foreach (var r in references)
            {
                foreach (var reference in r.Value)
                    GetManager(reference.Control)?.RegisterControl(reference.Control, reference.AttributeName, r.Key.Name);
            }
        }

        private static IDynControlManager GetManager(IDynControl ctrl)
        {
            for (var p = ctrl.ParentControl; p != null; p = p.ParentControl)
                if (p is IDynControlManager m) return m;
            return null;
        }

        public virtual void DeregisterControl(IDynControl ctrl)
        {
            foreach (var r in m_controlsReferences)
                DeregisterControl(r.Key.Name, r.Value, ctrl);
        }

        /// <summary>Takes the control's references of the list (key name) back from its control manager.</summary>
        public virtual void DeregisterControl(string name, List<Reference> references, IDynControl ctrl)
        {
            var manager = GetManager(ctrl);
            if (manager == null) return;
            foreach (var reference in references.Where(r => r.Control == ctrl))
                manager.DeregisterControl(ctrl, reference.AttributeName, name);
        }

        protected virtual void FinishControlInit()
        {
            ResolveControlReferences();
            ConnectEvents();
            m_initialized = true;
            ExecuteScripts(Methods.OnLoad);
        }

        public virtual void ConnectEvents()
        {
            foreach (var c in m_dynControls) ConnectEvents(c);
        }

        public virtual void ConnectEvents(IDynControl c)
        {
            DisconnectEvents(c);
            c.valueChanged += OnControlValueChanged;
            c.changed += OnControlStateChanged;
            c.valueReceived += OnControlValueReceived;
            c.valueSaved += OnControlValueSaved;
        }

        public virtual void DisconnectEvents()
        {
            foreach (var c in m_dynControls) DisconnectEvents(c);
        }

        public virtual void DisconnectEvents(IDynControl c)
        {
            c.valueChanged -= OnControlValueChanged;
            c.changed -= OnControlStateChanged;
            c.valueReceived -= OnControlValueReceived;
            c.valueSaved -= OnControlValueSaved;
        }

        public virtual void RecreatePage()
        {
            DisposeControls();
            CreatePage();
            LoadValues();
        }
        #endregion

        #region Controls
        public IDynControl GetControlByCID(string cid)
        {
            return GetControlByCID(cid, false);
        }

        /// <summary>The control of the page with the given absolute CID (or CID relative to the page).</summary>
        protected virtual IDynControl GetControlByCID(string cid, bool resolved = false)
        {
            if (string.IsNullOrEmpty(cid)) return null;
            string abs = cid[0] == DynControlInstanceInfo.CidSeparator
                ? cid : DynControlInstanceInfo.ToAbsoluteCID(m_configXmlPage.AbsoluteCID, cid);
            return m_dynControls.FirstOrDefault(c => c.Info.AbsoluteCID == abs)
                ?? m_dynControls.FirstOrDefault(c => c.Info.ControlID == cid);
        }

        public void SetAlwaysDisabled(bool disabled)
        {
            m_alwaysDisabled = disabled;
            foreach (var c in m_dynControls) c.AlwaysDisabled = disabled;
        }

        public virtual void Freeze(bool freeze)
        {
            m_freeze = freeze;
            foreach (var c in m_dynControls) c.Freeze(freeze);
        }

        public void ClearValuesChanged()
        {
            foreach (var c in m_dynControls) c.IsValueChanged = false;
            ButtonSetEnabled = false;
            m_dynTabControl?.SaveButtonEnabled(false);
        }

        /// <summary>True when values are changed; with ask the user is asked whether to save them.</summary>
        public virtual bool CheckChangedValues(bool ask)
        {
            if (!ValuesChanged()) return false;
            if (!ask) return true;
            var res = System.Windows.Forms.MessageBox.Show(
                InfoText.DoYouWantToSave, ConfigXmlPage.Name,
                System.Windows.Forms.MessageBoxButtons.YesNo);
            if (res == System.Windows.Forms.DialogResult.Yes) return true;
            ClearValuesChanged();
            return false;
        }

        public virtual void Deactivate()
        {
            Freeze(true);
        }

        public void OnDeselecting()
        {
            foreach (var c in m_dynControls.OfType<IDynBeforeUnload>()) { }
        }

        public virtual void SetLoadingAnimation(bool on) { }
        public virtual void SuspendDrawing() { }
        public virtual void ResumeDrawing() { }

        internal virtual bool RestartOfDevicesRequired()
        {
            return false;
        }

        /// <summary>Tells the user that the devices restart (text: another message than the default one).</summary>
        public void ShowResetDevicesMessage(string text = null)
        {
            Dialogs.TopMostMessageBox.Show(text ?? InfoText.NeedReboot, InfoText.Information,
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        }

        public void DisposeControls()
        {
            DisconnectEvents();
            foreach (var c in m_dynControls)
            {
                DeregisterControl(c);
                c.Dispose();
            }
            m_dynControls.Clear();
            m_controlAttributes.Clear();
            m_controlsReferences.Clear();
        }

        public virtual void Cleanup()
        {
            m_shutdown = true;
            DisposeControls();
        }
        #endregion

        #region Load and save
        public virtual void LoadValues(Action<LogicDynTabPage> done = null)
        {
            m_loadDone = done;
            IoErrors.Clear();
            State = PageState.Loading;
            var controls = m_dynControls.Where(c => !ControlManagerTools.IsCmID(c.Info.ID)).ToList();
            m_pendingLoads = controls.Count + 1;
            foreach (var c in controls)
            {
                // pages built by another way than CreatePage (a grid view line) are heard as well
                ConnectEvents(c);
                c.Freeze(false);
                c.Reset();
                c.LoadValues();
            }
            LoadFinished(null);
        }

        private void OnControlValueReceived(IDynControl ctrl)
        {
            if (State != PageState.Loading || ControlManagerTools.IsCmID(ctrl.Info.ID)) return;
            if (ctrl.ReadWriteError) IoErrors.AddRange(ctrl.StatusMessages.Select(m => m.Message));
            LoadFinished(ctrl);
        }

        private void LoadFinished(IDynControl ctrl)
        {
            if (--m_pendingLoads > 0) return;
            State = IoErrors.Count > 0 ? PageState.Error : PageState.Loaded;
            ExecuteScripts(Methods.OnValuesReceived);
            var done = m_loadDone;
            m_loadDone = null;
            done?.Invoke(this);
        }

        private Action<LogicDynTabPage> m_saveDone;

        /// <summary>Saves the changed values; done runs when all are saved.</summary>
        public void SaveValues(Action<LogicDynTabPage> done)
        {
            m_saveDone = done;
            SaveValues();
        }

        public virtual void SaveValues()
        {
            var changed = m_dynControls.Where(c => c.IsValueChanged && !ControlManagerTools.IsCmID(c.Info.ID)).ToList();
            if (changed.Any(c => !c.IsValidData()))
            {
                m_dynTabControl?.IConfigView?.SendPageValuesSaved(this, false, tr("LogicDynTabPage", "Invalid values."));
                m_saveDone = null;
                return;
            }
            ExecuteScripts(Methods.OnSave);
            IoErrors.Clear();
            m_saveSuccess = true;
            State = PageState.Saving;
            m_pendingSaves = changed.Count + 1;
            foreach (var c in changed) c.SaveValues();
            SaveFinished(null);
        }

        public bool HasWriteTask()
        {
            return State == PageState.Saving;
        }

        public void RemoveIoTaks()
        {
            if (State == PageState.Saving) State = PageState.Loaded;
            m_pendingSaves = 0;
        }

        private void OnControlValueSaved(IDynControl ctrl)
        {
            if (State != PageState.Saving || ControlManagerTools.IsCmID(ctrl.Info.ID)) return;
            if (ctrl.ReadWriteError)
            {
                m_saveSuccess = false;
                IoErrors.AddRange(ctrl.StatusMessages.Select(m => m.Message));
            }
            SaveFinished(ctrl);
        }

        private void SaveFinished(IDynControl ctrl)
        {
            if (--m_pendingSaves > 0) return;
            State = m_saveSuccess ? PageState.Loaded : PageState.Error;
            ExecuteScripts(Methods.OnValuesSaved);
            if (m_saveSuccess) ButtonSetEnabled = false;
            m_dynTabControl?.SaveButtonEnabled(ValuesChanged());
            m_dynTabControl?.IConfigView?.SendPageValuesSaved(this, m_saveSuccess, string.Join(Environment.NewLine, IoErrors));
            Action<LogicDynTabPage> done = m_saveDone;
            m_saveDone = null;
            done?.Invoke(this);
        }

        private void OnControlValueChanged(IDynControl ctrl)
        {
            if (m_freeze || !m_initialized) return;
            // a button's click alone changes no value: what its action changes enables saving; a control manager's
            // slave hands its change to the manager, which marks what it takes as changed
            if (!(ctrl is IDynButton) && !ControlManagerTools.IsCmID(ctrl.Info.ID))
            {
                ButtonSetEnabled = true;
                m_dynTabControl?.SaveButtonEnabled(true);
            }
            ExecuteScript(ctrl, Methods.OnGuiAction);
        }

        /// <summary>A control that marks its own value changed (IsValueChanged, e.g. the recording scheduler) enables saving too;
        /// a control manager's slave does not (its manager marks itself).</summary>
        private void OnControlStateChanged(IDynControl ctrl, ControlState oldState)
        {
            if (m_freeze || !m_initialized || ctrl.State != ControlState.Changed || ControlManagerTools.IsCmID(ctrl.Info.ID)) return;
            ButtonSetEnabled = true;
            m_dynTabControl?.SaveButtonEnabled(true);
        }

        protected virtual void TaskStateChanged(IIoTask task, TaskState state) { }
        #endregion

        #region Scripts
        /// <summary>The hook library of the layout collection this page comes from.</summary>
        protected virtual IConfigXmlLib ConfigXmlLib
        {
            get
            {
                var collection = IResourceView != null && IResourceView.Resource == CM_Resource.Preferences
                    ? ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences
                    : ConfigXmlCollectionFactory.ConfigXmlCollection;
                return collection?.LibBuildLoadContainer?.ConfigXmlLib;
            }
        }

        /// <summary>Runs the control's hook for the event, if its layout node has one.</summary>
        public virtual ExecuteGeneratedMethodResult ExecuteScript(IDynControl ctrl, Methods method)
        {
            ConfigXmlCsSrc src;
            if (ctrl?.Info.CsSrc == null || !ctrl.Info.CsSrc.TryGetValue(method, out src)) return null;
            var lib = ConfigXmlLib;
            if (lib == null) return null;
            return lib.ExecuteGeneratedMethod(this, src.GeneratedName, new object[0],
                new ExecParams(ctrl.Info.AbsoluteCID, ctrl.ValueString));
        }

        public void ExecuteScripts(Methods method)
        {
            foreach (var c in m_dynControls.ToList()) ExecuteScript(c, method);
        }
        #endregion
    }

    /// <summary>The controls of a page (groups included), found by absolute CID.</summary>
    public class DynControlList : List<IDynControl>
    {
        public IEnumerable<IDynControl> Controls { get { return this; } }

        public IDynControl GetByAbsoluteCID(string absoluteCID)
        {
            return this.FirstOrDefault(c => c.Info.AbsoluteCID == absoluteCID);
        }

        public IDynControlGroup GetControlGroup(string absoluteCID)
        {
            return this.OfType<IDynControlGroup>().FirstOrDefault(c => c.Info.AbsoluteCID == absoluteCID);
        }

        public bool Contains(string absoluteCID)
        {
            return GetByAbsoluteCID(absoluteCID) != null;
        }
    }

    /// <summary>A control manager key that controls of a page refer to ("cm:key" as id or attribute value).</summary>
    public class ReferenceInfo
    {
        public ReferenceInfo(string name)
        {
            Name = name ?? string.Empty;
        }

        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is ReferenceInfo other && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }
    }

    /// <summary>One reference: the control and its attribute (null when the control's id is the reference).</summary>
    public class Reference
    {
        public Reference(IDynControl control, string attributeName)
        {
            Control = control;
            AttributeName = attributeName;
        }

        public IDynControl Control { get; set; }
        public string AttributeName { get; private set; }
    }

    /// <summary>An IO job of a page (a value forwarder task, a file transfer ...).</summary>
    public interface IIoTask
    {
        TaskState State { get; }
        event TaskStateChangedDelegate stateChanged;
        void Cancel();
    }
}
