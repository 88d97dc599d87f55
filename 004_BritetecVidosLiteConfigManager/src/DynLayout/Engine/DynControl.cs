/*
 * The base of every control of a
 * configuration page. T is the wrapped GUI object (a WinForms control for the desktop, any object
 * for other views). It reads its value through the protocol manager chosen by the prefix of its
 * id, counts the answers of the targets (one request per device or video input), shows errors,
 * tracks changes and saves changed values the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Runs a state machine (Loaded, Loading, Saving, Changed, Error, Freeze) and counts answers
    /// against requests to tell when a load or save is done. A load opens with BeginLoad, which
    /// sets how many answers to expect, hands the id to the protocol manager with options whose
    /// callback is ValueResponse, and closes with EndLoad. Each answer goes through ValueResponse
    /// to AddValue, ValueWritten or RWError, which raise ReceivedCount or m_savedCount and check
    /// again for completion. Saving uses the same open/close pair, BeginSave and EndSave.
    /// Completion raises valueReceived or valueSaved and runs the page script, and state changes
    /// made through SetState raise changed with the old state.
    /// </summary>
    public abstract class DynControl<T> : IDynControl
    {
        /// <summary>
        /// The wrapped object; Control casts it to a WinForms Control, so for any other object
        /// Control is null and the width, height, visible, enabled and label steps do nothing.
        /// </summary>
        protected T m_control;
        /// <summary>
        /// Set when the answers of two targets differ during one load; cleared by BeginLoad and
        /// Reset.
        /// </summary>
        protected bool m_multipleValue;
        /// <summary>
        /// How many answers the open load or save waits for; LoadValues and SaveValues set it to
        /// TargetCount.
        /// </summary>
        protected int m_requestCount;
        /// <summary>
        /// Answers counted for a save, both successful writes and failures.
        /// </summary>
        protected int m_savedCount;
        /// <summary>
        /// While true, SetValueChanged and SendEventValueChanged return at once.
        /// </summary>
        protected bool m_freeze;
        /// <summary>
        /// True between BeginLoad and EndLoad, so answers that arrive during pm.LoadValue cannot
        /// finish the load early; EndLoad then checks again.
        /// </summary>
        private bool m_loadOpen;
        /// <summary>
        /// Same as m_loadOpen, for BeginSave and EndSave.
        /// </summary>
        private bool m_saveOpen;
        /// <summary>
        /// The control is enabled only while this and m_readOnly are both false.
        /// </summary>
        private bool m_alwaysDisabled;
        private bool m_readOnly;
        private bool m_visible = true;
        private bool m_isValueChanged;
        private ControlState m_state = ControlState.Loaded;
        private StatusInfo m_status = new StatusInfo(ControlStatus.None);
        /// <summary>
        /// Messages behind the tooltip; AddErrorMessage and LockControl skip a message whose text
        /// is already present.
        /// </summary>
        private readonly List<StatusInfo> m_statusMessages = new List<StatusInfo>();
        private readonly DynControlInstanceInfo m_info = new DynControlInstanceInfo();

        public event DynLayoutDefs.ValueChangedDelegate valueChanged;
        public event DynLayoutDefs.ControlChangedDelegate changed;
        public event DynLayoutDefs.ValueChangedDelegate valueReceived;
        public event DynLayoutDefs.ValueChangedDelegate valueSaved;

        protected DynControl() { }

        protected DynControl(T control)
        {
            m_control = control;
        }

        #region Properties
        public T DControl
        {
            get { return m_control; }
        }

        public DynControlInstanceInfo Info { get { return m_info; } }
        /// <summary>The page that holds the control (Info.IDynParentControl).</summary>
        public LogicDynTabPage IDynParentControl { get { return m_info?.IDynParentControl; } }
        public IDynControlGroup ParentControl { get; set; }
        public virtual Control Control { get { return m_control as Control; } }
        public virtual object ControlObject { get { return m_control; } }
        public virtual ClassInfo ClassInfo { get { return null; } }
        public ControlState State { get { return m_state; } }
        public StatusInfo Status { get { return m_status; } }
        public List<StatusInfo> StatusMessages { get { return m_statusMessages; } }
        public DisableConditionEnum DisableCondition { get; set; } = DisableConditionEnum.MultipleDevices;
        public bool SupportAutoSave { get; set; } = true;
        public TargetMode TargetMode { get; set; } = TargetMode.Devices;
        public IDynIndexControl IndexCtrl { get; set; }
        public int ReceivedCount { get; set; }
        public int SavedCount { get { return m_savedCount; } set { m_savedCount = value; } }
        public int RequestCount { get { return m_requestCount; } set { m_requestCount = value; } }
        /// <summary>A read or write failed; setting it puts the control into (or out of) the error state.</summary>
        public bool ReadWriteError
        {
            get { return m_state == ControlState.Error; }
            set
            {
                // Clearing the flag only leaves Error, going to Loaded; a Loading or Saving state
                // is left alone.
                if (value) SetState(ControlState.Error);
                else if (m_state == ControlState.Error) SetState(ControlState.Loaded);
            }
        }

        /// <summary>How the control fills its place in the page's layout.</summary>
        public DynAlignStyles AlignStyle { get; set; }
        public virtual bool MultipleValue { get { return m_multipleValue; } set { m_multipleValue = value; } }
        public virtual Padding DefaultMargin { get { return new Padding(3); } }

        public virtual string ValueString { get; set; }

        /// <summary>The value as sent to the device.</summary>
        public virtual string GuiValue
        {
            // SaveValues writes this, so a subclass can send a device form that differs from the
            // text shown.
            get { return ValueString; }
            set { ValueString = value; }
        }

        public virtual string CsvValue
        {
            get { return ValueString; }
            set { ValueString = value; }
        }

        public virtual string ToolTipText { get; set; }

        public virtual bool AlwaysDisabled
        {
            get { return m_alwaysDisabled; }
            set
            {
                m_alwaysDisabled = value;
                // Both flags are checked again, so clearing one leaves the control disabled while
                // the other is set.
                SetControlEnabled(!value && !m_readOnly);
            }
        }

        public virtual bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                m_readOnly = value;
                SetControlEnabled(!value && !m_alwaysDisabled);
            }
        }

        public virtual bool Visible
        {
            get { return m_visible; }
            set
            {
                m_visible = value;
                // The flag is kept even without a WinForms control, so Get("Visible") still
                // reports it.
                if (Control != null) Control.Visible = value;
            }
        }

        public virtual bool IsValueChanged
        {
            get { return m_isValueChanged; }
            set
            {
                m_isValueChanged = value;
                // True moves to Changed unless the control is in Error, so an error stays shown;
                // false returns to Loaded only from Changed, e.g. a Loading control stays Loading.
                if (value && m_state != ControlState.Error) SetState(ControlState.Changed);
                else if (!value && m_state == ControlState.Changed) SetState(ControlState.Loaded);
            }
        }
        #endregion

        #region State
        public virtual void SetState(ControlState state)
        {
            var oldState = m_state;
            m_state = state;
            switch (state)
            {
                case ControlState.Error:
                    // The error tooltip is the last collected message, or null when none was
                    // collected.
                    SetStatus(ControlStatus.Error, m_statusMessages.LastOrDefault()?.Message);
                    break;
                case ControlState.Loading:
                case ControlState.Saving:
                    // A new load or save drops the messages and status of the previous one.
                    m_statusMessages.Clear();
                    SetStatus(ControlStatus.None);
                    break;
            }
            // changed fires only on a real transition and carries the old state.
            if (oldState != state) changed?.Invoke(this, oldState);
        }

        /// <summary>Shows a status; message is its tooltip, text the line shown with it (when the control has one).</summary>
        public virtual void SetStatus(ControlStatus status, string message = null, string text = null)
        {
            m_status = new StatusInfo(status, message, text);
            // Only controls that implement IStatus show it; they get text when given, else
            // message.
            if (Control is IStatus st) st.SetDisplayStatus(status, text ?? message);
        }

        /// <summary>Shows a prepared status; lockControl also disables the control (a locked status).</summary>
        public void SetStatus(StatusInfo status, bool lockControl)
        {
            // The disable is done through AlwaysDisabled, so it lasts until that is cleared.
            if (lockControl) AlwaysDisabled = true;
            SetStatus(status.Category, status.Message, status.Details);
        }

        /// <summary>Takes over the given messages and shows the most severe of them.</summary>
        public void SetStatus(List<StatusInfo> messages)
        {
            m_statusMessages.Clear();
            if (messages != null) m_statusMessages.AddRange(messages);
            var category = ControlStatus.None;
            // The categories are combined with bitwise OR; an empty list gives None and an empty
            // message.
            foreach (var m in m_statusMessages) category |= m.Category;
            SetStatus(category, string.Join(Environment.NewLine, m_statusMessages.Select(m => m.Message)));
        }

        public void SetStatus()
        {
            // An error shows every collected message, one per line; otherwise ChangedFromDefault
            // is shown only while the value is changed.
            if (ReadWriteError) SetStatus(ControlStatus.Error, string.Join(Environment.NewLine, m_statusMessages.Select(m => m.Message)));
            else SetStatus(m_isValueChanged ? ControlStatus.ChangedFromDefault : ControlStatus.None);
        }

        public virtual void AddErrorMessage(string message)
        {
            // An empty or duplicate message is not added, but the control still goes into Error.
            if (!string.IsNullOrEmpty(message) && !m_statusMessages.Any(m => m.Message == message))
                m_statusMessages.Add(new StatusInfo(ControlStatus.Error, message));
            SetState(ControlState.Error);
        }

        /// <summary>Adds the error message of every value of a value forwarder answer that failed.</summary>
        public void AddErrorMessages(ValueForwarderEventArgs args)
        {
            foreach (ForwarderValue value in args.Values.Values)
            {
                // A value counts as failed when its receive or its transmit error counter is above
                // zero.
                if (value.RcpPlusValueStatus.ReceiveError > 0 || value.RcpPlusValueStatus.TransmitError > 0)
                    AddErrorMessage(value.RcpPlusValueStatus.ErrorMessage);
            }
        }

        public virtual void LockControl(string message)
        {
            // The message is kept as Locked, so SetStatus() after an error lists it with the
            // errors.
            if (!string.IsNullOrEmpty(message) && !m_statusMessages.Any(m => m.Message == message))
                m_statusMessages.Add(new StatusInfo(ControlStatus.Locked, message));
            AlwaysDisabled = true;
            SetStatus(ControlStatus.Locked, message);
        }

        protected virtual void SetControlEnabled(bool enabled)
        {
            // Only WinForms controls are touched; subclasses override this for other objects.
            if (Control != null) Control.Enabled = enabled;
        }

        public void SetValueChanged()
        {
            if (m_freeze) return;
            // The IsValueChanged setter moves the state to Changed before the events carry it.
            IsValueChanged = true;
            SendEventValueChanged();
        }

        public virtual void Freeze(bool freeze)
        {
            m_freeze = freeze;
            // The state is set directly, not through SetState, so no changed event fires;
            // unfreezing restores Loaded only if nothing changed the state meanwhile.
            if (freeze) m_state = ControlState.Freeze;
            else if (m_state == ControlState.Freeze) m_state = ControlState.Loaded;
        }

        public virtual void Reset()
        {
            m_multipleValue = false;
            m_isValueChanged = false;
            m_statusMessages.Clear();
            // m_requestCount is kept; the next BeginLoad or SaveValues sets it again.
            ReceivedCount = 0;
            m_savedCount = 0;
            // Set directly, so no changed event fires; SetStatus then clears the shown status.
            m_state = ControlState.Loaded;
            SetStatus(ControlStatus.None);
        }
        #endregion

        #region Attributes
        public virtual void SetAttributes(IDictionary<string, string> attributes)
        {
            if (attributes == null) return;
            // Keys are applied in the dictionary's order; tooltiptext is translated with the
            // TranslationContext set at that time.
            foreach (var a in attributes) SetAttribute(a.Key, a.Value);
        }

        public virtual void SetAttribute(string key, string val)
        {
            // Unknown keys are ignored here; subclasses add their own.
            switch (key)
            {
                case "id":
                    Info.ID = val;
                    break;
                case "cid":
                    Info.ControlID = val;
                    break;
                case "readonly":
                    // IsTrue accepts only "1" or "true" in any case, so "yes" makes the control
                    // writable.
                    ReadOnly = IsTrue(val);
                    break;
                case "enabled":
                    // Anything not true disables: "0", "yes" or an empty value all set
                    // AlwaysDisabled.
                    AlwaysDisabled = !IsTrue(val);
                    break;
                case "tooltiptext":
                    ToolTipText = DynLayoutTools.tr(Info.TranslationContext, val);
                    break;
                case "target":
                    // Only "videoinput" switches the mode; any other value leaves it as it was.
                    if (val == "videoinput") TargetMode = TargetMode.VideoInputs;
                    break;
                case "width":
                    // A value that is not a number is ignored and the size stays.
                    if (Control != null && int.TryParse(val, out int w)) Control.Width = w;
                    break;
                case "height":
                    if (Control != null && int.TryParse(val, out int h)) Control.Height = h;
                    break;
                case "cmd":
                    CmCMD = val;
                    break;
                case "labelText":
                    // a control manager renames a slave: the label beside it in its group's row
                    Info.Label = val;
                    if (Control?.Parent is System.Windows.Forms.TableLayoutPanel rows)
                    {
                        var pos = rows.GetPositionFromControl(Control);
                        // The label is the cell to the left in the same row; a control in column 0
                        // has none.
                        var label = pos.Column > 0 ? rows.GetControlFromPosition(pos.Column - 1, pos.Row) : null;
                        if (label != null) label.Text = val;
                    }
                    break;
            }
        }

        /// <summary>The device command (attribute cmd) a control manager reads and writes for this slave itself.</summary>
        public string CmCMD { get; protected set; }

        protected static bool IsTrue(string val)
        {
            return val != null && (val == "1" || val.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase));
        }

        public virtual object Get(string key)
        {
            switch (key)
            {
                case "Value": return ValueString;
                case "Visible": return Visible;
                case "Enabled": return !AlwaysDisabled;
                case "Label": return Info.Label;
                case "Changed": return IsValueChanged;
            }
            // Keys not listed give null.
            return null;
        }

        public virtual void Set(string key, object val)
        {
            switch (key)
            {
                // Setting the value this way does not mark it as changed.
                case "Value": ValueString = val?.ToString(); break;
                // Convert.ToBoolean turns null into false and throws for a string other than true
                // or false.
                case "Visible": Visible = Convert.ToBoolean(val); break;
                case "Enabled": AlwaysDisabled = !Convert.ToBoolean(val); break;
                case "Label": Info.Label = val?.ToString(); break;
                case "Changed": IsValueChanged = Convert.ToBoolean(val); break;
            }
        }
        #endregion

        #region Creation
        public virtual void FinishControlCreation() { }

        public virtual bool IsValidData() { return true; }

        public virtual IDynControl Clone(ConfigType type, Attributes attributes)
        {
            // The base ClassInfo is null, so only subclasses that return one can be cloned.
            if (ClassInfo == null) return null;
            // Forms uses CreateControl; other views use CreateWebControl, which falls back to
            // createControl.
            var res = type == ConfigType.Forms ? ClassInfo.CreateControl(attributes) : ClassInfo.CreateWebControl(attributes);
            if (res == null) return null;
            // The identity is copied before FinishControlCreation and SetAttributes, so both
            // already see the id, the page and the TranslationContext.
            res.Info.ID = Info.ID;
            res.Info.ControlID = Info.ControlID;
            res.Info.AbsoluteCID = Info.AbsoluteCID;
            res.Info.Label = Info.Label;
            res.Info.TranslationContext = Info.TranslationContext;
            res.Info.ConfigXmlNode = Info.ConfigXmlNode;
            res.Info.IDynParentControl = Info.IDynParentControl;
            res.Info.CsSrc = Info.CsSrc;
            res.FinishControlCreation();
            res.SetAttributes(attributes);
            return res;
        }

        /// <summary>
        /// Disposes the wrapped object when it is IDisposable.
        /// </summary>
        public virtual void Dispose()
        {
            (m_control as IDisposable)?.Dispose();
        }
        #endregion

        #region Value I/O
        /// <summary>Options whose answer comes back to this control (AddValue, ValueWritten, RWError).</summary>
        public virtual ValueOptions GetValueOptions(object tag = null)
        {
            // Answers go to ValueResponse with the control's Sync setting.
            return new ValueOptions(Info.Sync, ValueResponse, tag);
        }

        /// <remarks>GetValueOptions(null) binds here (a delegate is more specific than object): the tag is null and
        /// the answer comes back to this control.</remarks>
        public ValueOptions GetValueOptions(Device.ValueResponseEvent callback, object tag = null)
        {
            // A null callback falls back to ValueResponse.
            return new ValueOptions(Info.Sync, callback ?? ValueResponse, tag);
        }

        protected IIoTarget Targets
        {
            // Null when the control has no page or the page has no resource view; TargetCount is
            // then 0.
            get { return Info.IDynParentControl?.IResourceView?.Targets; }
        }

        protected int TargetCount
        {
            get
            {
                var t = Targets;
                if (t == null) return 0;
                // Video-input controls count cameras, others devices: with Cameras listing 8 and
                // Devices 2, such a control waits for 8 answers, another for 2.
                return TargetMode == TargetMode.VideoInputs
                    ? (t.Cameras?.Count() ?? 0) : (t.Devices?.Count() ?? 0);
            }
        }

        public virtual void LoadValues()
        {
            var pm = Info.ProtocolManager();
            if (pm == null || string.IsNullOrEmpty(Info.ID))
            {
                // nothing to read: loaded at once, and the page counts it as answered
                SetState(ControlState.Loaded);
                SendEventValueReceived();
                return;
            }
            // With zero targets EndLoad finishes at once, since 0 answers meet 0 requests.
            BeginLoad(TargetCount);
            pm.LoadValue(Info.ID, GetValueOptions(), null, this);
            EndLoad();
        }

        /// <summary>Reads one value through the protocol manager of its id (all targets of the page when target is null).</summary>
        public void LoadValue(string id, ValueOptions vo, IIoTarget target = null)
        {
            var pm = Info.IDynParentControl?.IResourceView?.ProtocolManagerCollection?.Get(id);
            // Without a protocol manager the request is not sent and nothing is counted; only the
            // error is recorded.
            if (pm == null)
            {
                AddErrorMessage(DynLayoutTools.tr("DynControl", "No protocol for") + " " + id);
                return;
            }
            pm.LoadValue(id, vo, target, this);
        }

        public virtual void SaveValues()
        {
            // Unchanged values are not written.
            if (!IsValueChanged) return;
            BeginSave();
            // Set after BeginSave, which zeroes the count; the open save keeps answers from
            // finishing it before this line.
            m_requestCount = TargetCount;
            SaveValue(Info.ID, GuiValue);
            EndSave();
        }

        public void SaveValue(string id, object val)
        {
            SaveValue(id, val, null);
        }

        /// <summary>Writes one value to invalidTarget (the page's targets when null).</summary>
        public void SaveValue(string id, object val, IIoTarget invalidTarget)
        {
            IIoTarget target = invalidTarget;
            var pm = Info.IDynParentControl?.IResourceView?.ProtocolManagerCollection?.Get(id);
            if (pm == null)
            {
                AddErrorMessage(DynLayoutTools.tr("DynControl", "No protocol for") + " " + id);
                return;
            }
            // The options come from GetValueOptions(), so the answers come back through
            // ValueResponse.
            pm.SaveValue(val, id, GetValueOptions(), target, this);
        }

        public void BeginLoad(int requestCount = 0)
        {
            m_loadOpen = true;
            m_requestCount = requestCount;
            ReceivedCount = 0;
            m_multipleValue = false;
            // The Loading state clears the previous messages and status.
            SetState(ControlState.Loading);
        }

        public void EndLoad()
        {
            m_loadOpen = false;
            CheckReceiveStatus();
        }

        public void BeginSave()
        {
            m_saveOpen = true;
            // Callers set the count after this, as SaveValues does.
            m_requestCount = 0;
            m_savedCount = 0;
            SetState(ControlState.Saving);
        }

        public void EndSave()
        {
            m_saveOpen = false;
            CheckSaveStatus();
        }

        /// <summary>True once every request has been answered; finishes the load then.</summary>
        public virtual bool CheckReceiveStatus()
        {
            // Answers are ignored while the load is open or when the state is neither Loading nor
            // Error, e.g. a stray answer while Loaded.
            if (m_loadOpen || m_state != ControlState.Loading && m_state != ControlState.Error) return false;
            // With 3 targets and 2 answers this returns false; the third answer finishes the load.
            if (ReceivedCount < m_requestCount) return false;
            // An Error stays Error; the load still completes, and its events fire.
            if (m_state != ControlState.Error) SetState(ControlState.Loaded);
            OnValuesLoaded();
            SendEventValueReceived();
            return true;
        }

        protected virtual void CheckSaveStatus()
        {
            if (m_saveOpen || m_savedCount < m_requestCount) return;
            // Only a save with no error clears the changed flag; after an error the value stays
            // marked as changed.
            if (m_state == ControlState.Saving)
            {
                // Set on the field so the setter does not change the state before SetState below.
                m_isValueChanged = false;
                SetState(ControlState.Loaded);
                SetStatus();
            }
            // These run after failed saves too.
            OnValuesSaved();
            SendEventValueSaved();
        }

        public virtual void AddValue(string id, object val, ValueOptions vo = null)
        {
            // A byte array becomes hex without dashes, e.g. {0x0A, 0xFF} gives "0AFF"; null stays
            // null.
            string s = val as string ?? (val is byte[] arr ? BitConverter.ToString(arr).Replace("-", "") : val?.ToString());
            // The first answer sets the value; a later one that differs only flags multiple
            // values. Answers "5", "5", "7" leave "5" with MultipleValue true.
            if (ReceivedCount > 0 && ValueString != s) m_multipleValue = true;
            else if (ReceivedCount == 0) ValueString = s;
            ReceivedCount++;
            CheckReceiveStatus();
        }

        public virtual void ValueWritten(string id, ValueOptions vo)
        {
            m_savedCount++;
            CheckSaveStatus();
        }

        public virtual void RWError(string id, ValueOptions vo)
        {
            // AddErrorMessage sets the state to Error, so the next test hinges on m_saveOpen: the
            // error counts as a save answer while a save is open, else as a load answer.
            AddErrorMessage(vo?.ErrorMessage);
            if (m_state != ControlState.Saving && !m_saveOpen)
            {
                ReceivedCount++;
                CheckReceiveStatus();
            }
            else
            {
                m_savedCount++;
                CheckSaveStatus();
            }
        }

        public virtual void ValueResponse(string id, object val, ValueOptions vo)
        {
            // Errors come first; otherwise the Saving state decides between a write confirmation
            // and a read value.
            if (vo != null && vo.Error) RWError(id, vo);
            else if (State == ControlState.Saving) ValueWritten(id, vo);
            else AddValue(id, val, vo);
        }

        protected virtual void OnValuesLoaded() { }
        protected virtual void OnValuesSaved() { }
        #endregion

        #region Events
        public void SendEventValueChanged()
        {
            // While frozen neither event fires.
            if (m_freeze) return;
            valueChanged?.Invoke(this);
            // changed carries the current state here, not the old one.
            changed?.Invoke(this, m_state);
        }

        public void SendEventValueReceived()
        {
            valueReceived?.Invoke(this);
            // The page script for this control runs after the event's handlers.
            ExecuteScript(Methods.OnValuesReceivedCtrl);
        }

        public void SendEventValueSaved()
        {
            valueSaved?.Invoke(this);
            ExecuteScript(Methods.OnValuesSavedCtrl);
        }

        public void ExecuteScript(Methods method)
        {
            // Does nothing without a page.
            Info.IDynParentControl?.ExecuteScript(this, method);
        }

        /// <summary>Enter in a control saves the page (as the save button does).</summary>
        public bool CheckControlKey(Keys key, IDynControl ctrl)
        {
            // Only Enter is taken; it saves the page of ctrl and returns true to show the key was
            // handled.
            if (key != Keys.Enter || ctrl?.Info.IDynParentControl == null) return false;
            ctrl.Info.IDynParentControl.SaveValues();
            return true;
        }
        #endregion
    }
}
