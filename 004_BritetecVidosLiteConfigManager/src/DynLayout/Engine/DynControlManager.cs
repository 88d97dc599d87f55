/*
 * A control that manages other
 * controls of its page (its slaves). A slave has an id "cm:<key>" and registers under <key>; an
 * attribute of any control whose value is "cm:<key>" registers an AttributeInfo under <key>, so
 * the manager can set that attribute (e.g. a value map) later. A slave's change is handed to
 * OnValueChanged instead of being saved by the slave itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>The part of every control manager the page uses to register slaves.</summary>
    public interface IDynControlManager : IDynControlGroup
    {
        void RegisterControl(IDynControl iDynControl, string attributeName, string key);
        void DeregisterControl(IDynControl iDynControl, string attributeName, string key);
    }

    public abstract class DynControlManager<T> : DynControl<T>, IDynControlManager
    {
        protected Dictionary<string, IDynControl> m_registeredControlsByKey = new Dictionary<string, IDynControl>();
        protected Dictionary<string, List<AttributeInfo>> m_registredAttibutesByKey = new Dictionary<string, List<AttributeInfo>>();
        protected readonly List<IDynControl> m_controls = new List<IDynControl>();
        protected bool m_needReset;
        private int m_layoutSuspended;

        protected DynControlManager() { }

        protected DynControlManager(T control) : base(control) { }

        public virtual void AddControl(IDynControl control)
        {
            if (control == null || m_controls.Contains(control)) return;
            m_controls.Add(control);
            // a manager without a window of its own (m_control = new object()) shows its slaves in its group
            if (Control == null)
                ParentControl?.AddControl(control);
            if (Control != null && control.Control != null && !(control.Control.Parent != null))
                Control.Controls.Add(control.Control);
        }

        public virtual void RegisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            if (iDynControl == null) return;
            if (string.IsNullOrEmpty(key)) key = GetKey(iDynControl);
            if (string.IsNullOrEmpty(key)) return;
            if (string.IsNullOrEmpty(attributeName))
            {
                m_registeredControlsByKey[key] = iDynControl;
                iDynControl.valueChanged -= OnSlaveValueChanged;
                iDynControl.valueChanged += OnSlaveValueChanged;
            }
            else
            {
                List<AttributeInfo> list;
                if (!m_registredAttibutesByKey.TryGetValue(key, out list))
                    m_registredAttibutesByKey[key] = list = new List<AttributeInfo>();
                list.Add(new AttributeInfo(iDynControl, attributeName));
            }
        }

        public virtual void DeregisterControl(IDynControl iDynControl, string attributeName, string key)
        {
            if (iDynControl == null) return;
            if (string.IsNullOrEmpty(key)) key = GetKey(iDynControl);
            if (string.IsNullOrEmpty(key)) return;
            if (string.IsNullOrEmpty(attributeName))
            {
                if (m_registeredControlsByKey.TryGetValue(key, out var c) && c == iDynControl)
                    m_registeredControlsByKey.Remove(key);
                iDynControl.valueChanged -= OnSlaveValueChanged;
            }
            else if (m_registredAttibutesByKey.TryGetValue(key, out var list))
                list.RemoveAll(a => a.TargetIDynControl == iDynControl && a.AttributeName == attributeName);
        }

        private void OnSlaveValueChanged(IDynControl sender)
        {
            if (m_freeze) return;
            OnValueChanged(sender);
        }

        /// <summary>A slave's value was changed by the user; a button's click alone changes nothing.</summary>
        protected virtual void OnValueChanged(IDynControl iDynControl)
        {
            if (!(iDynControl is IDynButton)) SetValueChanged();
        }

        public string GetKey(IDynControl iDynControl)
        {
            return ControlManagerTools.GetTarget(iDynControl?.Info.ID);
        }

        public IDynControl GetSlave(string key)
        {
            IDynControl res;
            m_registeredControlsByKey.TryGetValue(key, out res);
            return res;
        }

        public TC GetSlave<TC>(string key) where TC : class, IDynControl
        {
            return GetSlave(key) as TC;
        }

        public bool SlaveExists(string key)
        {
            return key != null && m_registeredControlsByKey.ContainsKey(key);
        }

        public IEnumerable<IDynControl> GetSlaves(string[] keys)
        {
            return keys.Where(SlaveExists).Select(GetSlave).ToList();
        }

        public IEnumerable<IDynControl> GetSlaves2(params string[] keys)
        {
            return GetSlaves(keys);
        }

        /// <summary>A control of the manager's page by its CID and class name (e.g. "groupbox").</summary>
        public IDynControl GetControl(string cid, string className)
        {
            var page = Info.IDynParentControl;
            if (page == null) return null;
            return page.DynControls.FirstOrDefault(c => c.Info.ControlID == cid
                && (className == null || (c.ClassInfo != null && c.ClassInfo.Name == className)));
        }

        public TC GetControl<TC>(string cid) where TC : class, IDynControl
        {
            return Info.IDynParentControl?.DynControls.OfType<TC>().FirstOrDefault(c => c.Info.ControlID == cid);
        }

        public void SetControlVisibleByKey(string key, bool visible)
        {
            var c = GetSlave(key);
            if (c != null) SetControlRowVisible(c, visible);
        }

        public void SetControlVisibleByKey(string[] keys, bool visible)
        {
            foreach (var key in keys) SetControlVisibleByKey(key, visible);
        }

        /// <summary>Shows or hides a slave; in a table layout the label beside it goes with it.</summary>
        public void SetControlRowVisible(IDynControl control, bool visible)
        {
            if (control == null) return;
            control.Visible = visible;
            var parent = control.Control?.Parent as System.Windows.Forms.TableLayoutPanel;
            if (parent != null)
            {
                var pos = parent.GetPositionFromControl(control.Control);
                var label = pos.Column > 0 ? parent.GetControlFromPosition(pos.Column - 1, pos.Row) : null;
                if (label != null) label.Visible = visible;
            }
        }

        /// <summary>Shows the control's error messages in the given group (or the manager's own group).</summary>
        public void SetErrorMessageInGroup(IDynControlGroup group = null, HashSet<string> messages = null)
        {
            ShowErrorMessages(group, messages);
        }

        public void SetErrorMessageInGroup(IDynControl group)
        {
            ShowErrorMessages(group, null);
        }

        private void ShowErrorMessages(IDynControl group, HashSet<string> messages)
        {
            var target = group ?? ParentControl ?? this;
            var list = messages != null ? messages.ToList() : StatusMessages.Select(m => m.Message).ToList();
            foreach (var m in list) target.AddErrorMessage(m);
            if (list.Count == 0) target.SetStatus(ControlStatus.None);
        }

        /// <summary>A manager without a window of its own shows its status, such as an error of IsValidData, on its slaves.</summary>
        public override void SetStatus(ControlStatus status, string message = null, string text = null)
        {
            base.SetStatus(status, message, text);
            if (Control == null)
                foreach (var c in m_registeredControlsByKey.Values) c.SetStatus(status, message, text);
        }

        public void SuspendLayout()
        {
            if (m_layoutSuspended++ == 0) Control?.SuspendLayout();
        }

        public void ResumeLayout()
        {
            if (m_layoutSuspended > 0 && --m_layoutSuspended == 0) Control?.ResumeLayout();
        }

        public override void Freeze(bool freeze)
        {
            base.Freeze(freeze);
            foreach (var c in m_registeredControlsByKey.Values) c.Freeze(freeze);
        }

        public override void Reset()
        {
            base.Reset();
            m_needReset = false;
        }

        /// <summary>A save that ends takes the slaves' changes with it: they hold the values saved.</summary>
        public override void SetState(ControlState state)
        {
            bool saved = State == ControlState.Saving && state == ControlState.Loaded;
            base.SetState(state);
            if (saved)
            {
                foreach (var c in m_registeredControlsByKey.Values) c.IsValueChanged = false;
            }
        }

        public override void Dispose()
        {
            foreach (var c in m_registeredControlsByKey.Values) c.valueChanged -= OnSlaveValueChanged;
            m_registeredControlsByKey.Clear();
            m_registredAttibutesByKey.Clear();
            base.Dispose();
        }
    }
}
