/*
 * What every control of a
 * configuration page offers to its page, its manager, the protocol managers and the grid view.
 * ControlState is the load/save state a control is in.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// The page reacts to a state change only when the new state is Changed, which enables saving.
    /// </summary>
    public enum ControlState
    {
        Loading,
        Loaded,
        Saving,
        Changed,
        Error,
        Freeze
    }

    /// <summary>
    /// The page counts valueReceived and valueSaved to know when loading and saving end. Each
    /// LoadValues and each SaveValues should therefore end in exactly one such event, or the page
    /// stays in Loading or Saving.
    /// </summary>
    public interface IDynControl : IDisposable
    {
        event DynLayoutDefs.ValueChangedDelegate valueChanged;
        event DynLayoutDefs.ControlChangedDelegate changed;
        event DynLayoutDefs.ValueChangedDelegate valueReceived;
        event DynLayoutDefs.ValueChangedDelegate valueSaved;

        /// <summary>
        /// The page reads ID, AbsoluteCID, Label, ControlID and CsSrc from Info to find controls,
        /// name invalid ones and run their hooks.
        /// </summary>
        DynControlInstanceInfo Info { get; }
        IDynControlGroup ParentControl { get; set; }
        Control Control { get; }
        object ControlObject { get; }
        ClassInfo ClassInfo { get; }
        ControlState State { get; }
        StatusInfo Status { get; }
        List<StatusInfo> StatusMessages { get; }
        string ValueString { get; set; }
        string GuiValue { get; set; }
        string CsvValue { get; set; }
        bool AlwaysDisabled { get; set; }
        bool Visible { get; set; }
        bool ReadOnly { get; set; }
        /// <summary>
        /// The page picks the controls to save by this flag, and ClearValuesChanged resets it on
        /// every control.
        /// </summary>
        bool IsValueChanged { get; set; }
        bool MultipleValue { get; set; }
        /// <summary>
        /// When this is set as valueReceived or valueSaved fires, the page copies StatusMessages
        /// into its IoErrors, and a save then counts as failed.
        /// </summary>
        bool ReadWriteError { get; set; }
        int RequestCount { get; set; }
        TargetMode TargetMode { get; set; }
        string ToolTipText { get; set; }
        Padding DefaultMargin { get; }
        IDynIndexControl IndexCtrl { get; set; }

        void SetAttribute(string name, string value);
        void SetAttributes(IDictionary<string, string> attributes);
        object Get(string key);
        void Set(string key, object value);
        void AddValue(string id, object value, ValueOptions vo = null);
        string CmCMD { get; }
        void ValueWritten(string id, ValueOptions vo);
        void RWError(string id, ValueOptions vo);
        void ValueResponse(string id, object value, ValueOptions vo);
        void AddErrorMessage(string message);
        void Reset();
        void LoadValues();
        void SaveValues();
        void Freeze(bool freeze);
        void FinishControlCreation();
        /// <summary>
        /// SaveValues refuses the whole page when any changed control returns false here.
        /// </summary>
        bool IsValidData();
        void LockControl(string message);
        void SetStatus(ControlStatus status, string message = null, string text = null);
        void SetStatus(StatusInfo status, bool lockControl);
        void SetStatus(List<StatusInfo> messages);
        void SendEventValueReceived();
        void SendEventValueSaved();
        void ExecuteScript(Methods method);
        IDynControl Clone(ConfigType type, Attributes attributes);
        ValueOptions GetValueOptions(object tag = null);
        ValueOptions GetValueOptions(Resources.Devices.Device.ValueResponseEvent callback, object tag = null);
        bool CheckReceiveStatus();
    }
}

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>A control that holds other controls of the page (group box, manager).</summary>
    public interface IDynControlGroup : IDynControl
    {
        /// <summary>
        /// Used for the controls that a group or manager holds. The page finds a control's manager
        /// by walking ParentControl upward.
        /// </summary>
        void AddControl(IDynControl control);
    }

    public static class DynLayoutDefs
    {
        /// <summary>
        /// The page subscribes one handler of this type to each of valueChanged, valueReceived and
        /// valueSaved.
        /// </summary>
        public delegate void ValueChangedDelegate(IDynControl sender);
        /// <summary>The index control chose another index (a handler may cancel the change).</summary>
        public delegate void IndexValueChangedDelegate(IDynControl sender, ValueChangedAction action, System.ComponentModel.CancelEventArgs args);
        /// <summary>The value or the state of a control changed (oldState: the state before).</summary>
        public delegate void ControlChangedDelegate(IDynControl sender, ControlState oldState);
    }

    public enum ConfigType
    {
        Forms,
        Web
    }

    public enum DynAlignStyles
    {
        None,
        HFill
    }

    /// <summary>
    /// The values are bits, so they combine: 3 means Highlight and BackgroundSaving together.
    /// </summary>
    [Flags]
    public enum ControlFlags
    {
        None = 0,
        Highlight = 1,
        BackgroundSaving = 2
    }

    /// <summary>A page control that may keep the user on the page before another one is selected.</summary>
    public interface IDynBeforeUnload
    {
        bool IsBeforeUnloadSupported { get; }
        void OnBeforeUnload(System.ComponentModel.CancelEventArgs e, Action continueWith);
    }
}
