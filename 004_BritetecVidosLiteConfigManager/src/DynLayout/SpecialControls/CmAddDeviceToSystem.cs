/*
 * Adds the devices selected in the resource view to the local recording configuration or, when the
 * root configuration is of type CBS, to that service. LoadValues asks each supported device for
 * its user-option limits, counts the replies in OnForwarderValueLoaded and then calls InitGUI,
 * which fills the fields and builds one task queue per device in m_deviceTasks. SaveValues fills
 * those queues and StartTasks runs the first task of each. Completion callbacks mark a task
 * finished and call CheckTask, which runs the next task and refreshes the status text. The CBS
 * path waits until every device is ready, then drives CmCBS through its dbchanged events, and the
 * nested ConfigsList fills the target-group dialog.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security;
using System.Text;
using System.Windows.Forms;
using Britetec;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Collections.ValueContainer;
using Britetec.VidosLite.ConfigManager.Components.Repository;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.SystemConfig.SCElements;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Child fields are looked up with GetSlave by the CIDs names. Per-run state is kept in the
    /// private fields, and Reset clears it at the start of every LoadValues.
    /// </summary>
    public class CmAddDeviceToSystem : DynControlManager<object>
    {
        #region consts

        /// <summary>
        /// GetSlave and the switch in OnValueChanged look up child controls by these strings, so
        /// they must equal the names the layout gives those controls.
        /// </summary>
        public class CIDs
        {
            public const string URL = "URL";
            public const string User = "User";
            public const string Password = "Password";
            public const string Group = "Group";
            public const string AddToSystem = "AddToSystem";
            public const string SetInitialPasswordOnly = "SetInitialPasswordOnly";
            public const string Info = "Info";
            public const string PasswordPolicy = "PasswordPolicy";
        }

        #endregion

        #region internal enums/classes

        /// <summary>
        /// ProcessTask only ever runs Tasks[0]. The order in which SaveValues adds entries is
        /// therefore the order in which they run.
        /// </summary>
        public enum TaskEn
        {
            None,
            SetInitialPassword,
            AddToLocal,
            UpdateInLocal,
            AddToCBS
        }

        /// <summary>
        /// Holds one device's pending steps and their result. A failed step sets Error and stays in
        /// Tasks, so ProcessTask skips the device from then on. Done is set only when a successful
        /// step empties the list.
        /// </summary>
        public class DeviceTaskCollection
        {
            public string UserName { get; set; }
            public string Group { get; set; } = "";
            public System.Security.SecureString Password { get; set; }
            public List<TaskEn> Tasks { get; set; } = new List<TaskEn>();
            public bool Done { get; private set; }
            public bool Error { get; private set; }
            public bool InitPassword { get; private set; } = false;
            public bool IsAttached { get; private set; } = false;

            /// <summary>
            /// initPassword is the device's forced-password flag, which makes SaveValues queue
            /// SetInitialPassword. attached records that the device was found in the root
            /// configuration, which chooses UpdateInLocal over AddToLocal.
            /// </summary>
            public DeviceTaskCollection(bool initPassword, bool attached)
            {
                InitPassword = initPassword;
                IsAttached = attached;
            }

            /// <summary>
            /// Example: Tasks [SetInitialPassword, AddToLocal]. A success on SetInitialPassword
            /// leaves [AddToLocal], and a later success on AddToLocal empties the list and sets
            /// Done. A failure at any point only sets Error. A success for a step that is not in
            /// the list removes nothing but still sets Done if the list is already empty.
            /// </summary>
            public void TaskFinished(TaskEn task, bool Success)
            {
                if (Success == false)
                {
                    Error = true;
                }
                else
                {
                    Tasks.Remove(task);
                    if (Tasks.Count == 0)
                    {
                        Done = true;
                    }
                }
            }
        }

        /// <summary>
        /// Filled by InitGUI, given its steps by SaveValues and cleared by Reset. Its keys are the
        /// devices this run works on, and its count is the total shown by SetStatus.
        /// </summary>
        private Dictionary<IDevice, DeviceTaskCollection> m_deviceTasks = new Dictionary<IDevice, DeviceTaskCollection>();
        /// <summary>
        /// Keeps every started DeviceCreator until its completion arrives. It is locked because the
        /// completion callback can come in off the UI thread before CreateDeviceFinishedInvoke
        /// marshals it.
        /// </summary>
        private ArrayList m_deviceCreator = new ArrayList();
        /// <summary>
        /// Devices that have reached their AddToCBS step. The batch starts only once this set is as
        /// large as m_deviceTasks.
        /// </summary>
        private HashSet<IDevice> m_readyForAddToCBS = new HashSet<IDevice>();
        /// <summary>
        /// Built once by GetClassInfo and shared by every instance.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Set only by Freeze. StartTasks, CheckTask and the device, creator and CmCBS callbacks
        /// all return early while it is true.
        /// </summary>
        bool m_freeze = false;

        /// <summary>
        /// Exists only while the target-group dialog is open. EditTargetGroup sets it back to null
        /// afterwards.
        /// </summary>
        CmAddDeviceToSystem.ConfigsList m_configList = null;
        /// <summary>
        /// Target chosen in the group dialog. When it is still null at save time, SaveValues points
        /// it at the root configuration with an empty path and no pool.
        /// </summary>
        CmAddDeviceToSystem.ConfigInfo m_groupConfigInfo = null;
        /// <summary>
        /// Keeps the edit button from being added again, because LoadValues runs once for every
        /// selection change.
        /// </summary>
        private bool m_editGroupIconAdded = false;

        ComboBoxDialog m_editTargetGroupDialog = null;
        DynTextBoxControl m_ctrlEditGroup = null;
        /// <summary>
        /// Found through GetControl when the CBS batch starts. It is unsubscribed from dbchanged in
        /// Reset and SetAddToCBSError so that stale events stop arriving.
        /// </summary>
        CmCBS m_cmCBS = null;
        /// <summary>
        /// Set by AddDevicesToCBS and cleared only by Reset, so at most one CBS batch starts per
        /// run.
        /// </summary>
        private bool m_addtoCBSRunning = false;
        /// <summary>
        /// Set by the SetInitialPasswordOnly button. ProcessTask then marks every other step as
        /// succeeded, so only passwords are written.
        /// </summary>
        private bool m_setInitialPasswordOnly = false;

        #endregion

        #region member variables/objects

        /// <summary>
        /// Receive one value per supported device in OnForwarderValueLoaded. InitGUI reads their
        /// count, minimum and multiple-value state across all devices.
        /// </summary>
        public UInt32ValueContainer m_maxUserNameLength = new UInt32ValueContainer();
        public UInt32ValueContainer m_maxPasswordLength = new UInt32ValueContainer();
        public BoolValueContainer m_passwordUserSupport = new BoolValueContainer();
        #endregion

        #region konstruktor/destruktor

        public CmAddDeviceToSystem()
        {
            m_control = new object();
        }

        #endregion

        #region events
        /// <summary>
        /// The change flag is cleared before the base handler runs. A password edit only
        /// re-evaluates which buttons may be used. The two buttons mark the control as changed and
        /// ask the parent view to save, which starts the task run. SetInitialPasswordOnly sets its
        /// flag first so that run writes passwords only.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            iDynControl.IsValueChanged = false;
            base.OnValueChanged(iDynControl);

            var ctrl = ControlManagerTools.Parse(iDynControl);
            switch (ctrl.Name)
            {
                case CIDs.Password:
                {
                    UpdateSetInitialPasswordOnlyState();
                    break;
                }
                case CIDs.AddToSystem:
                {
                    SetValueChanged();
                    ParentControl.Info.IDynParentControl.IResourceView.Save(false);
                    break;
                }
                case CIDs.SetInitialPasswordOnly:
                {
                    m_setInitialPasswordOnly = true;
                    SetValueChanged();
                    ParentControl.Info.IDynParentControl.IResourceView.Save(false);
                }
                break;
            }
        }

        #endregion
        #region public properties

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        #endregion

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmAddDeviceToSystem();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmAddDeviceToSystem();
        }

        /// <summary>
        /// Built lazily on first use. The desktop and web factories both point at CreateDynControl.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("CMAddDeviceToSystem");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Devices that are not RcppDevice always give false, so LoadValues never queries them and
        /// InitGUI leaves them out of cntConfAdvUserOptionsSupported. An RcppDevice qualifies by
        /// its camera type or DEC platform together with a minimum software version for each.
        /// </summary>
        private static bool IsConfAdvUserOptionsSupported(IDevice device)
        {
            var rcppDevice = device as RcppDevice;
            if (rcppDevice != null && (rcppDevice.TypeInfo.IsCPPxCamera && rcppDevice.SWVersionInt >= 0x600
                                       || rcppDevice.TypeInfo.Platform == DTPlatform.DEC &&
                                       rcppDevice.SWVersionInt >= 0x950))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing while no devices are selected. Reset must come before InitGUI because
        /// InitGUI adds to m_deviceTasks with Dictionary.Add, which throws on a device that is
        /// already present.
        /// </summary>
        public override void LoadValues()
        {
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
                return;

            if (!m_editGroupIconAdded)
            {
                m_editGroupIconAdded = true;

                // The Group field gets an edit button that opens the target-group dialog. This
                // only works when the slave is a DynTextBoxControl.
                var slave = GetSlave(CIDs.Group).Control;
                m_ctrlEditGroup = slave as DynTextBoxControl;
                if (m_ctrlEditGroup != null)
                {
                    m_ctrlEditGroup.AddButton(new ButtonInfo("\uE152",null));
                    m_ctrlEditGroup.ButtonClicked += OnEditGroup_ButtonClicked;
                }
            }

            Reset();
            // The query is lazy, so Count() and the foreach below each run the version check
            // again.
            var devices = Info.IDynParentControl.IResourceView.Targets.Devices.Where(d => IsConfAdvUserOptionsSupported(d));

            // With no device to ask, the fields are filled at once with the default length limits.
            if (devices.Count() == 0)
            {
                InitGUI();
                return;
            }

            // All fields stay disabled and a loading text is shown until InitGUI enables them
            // again.
            BlockGui();

            // One reply is expected per queried device. Example: three supported devices add 3 to
            // RequestCount, and the third call of OnForwarderValueLoaded runs InitGUI.
            BeginLoad(0);
            RequestCount += devices.Count();

            Hashtable hashTable = new Hashtable();
            hashTable.Add(RcpPlusValue.GetRcppTagCode(OpCode.ConfAdvUserOptions),
                          new ForwarderValue(OpCode.ConfAdvUserOptions, 0, 1, 5000, 0));

            // The cast holds because the filter above only lets RcppDevice instances through. Each
            // load task reports to OnForwarderValueLoaded.
            foreach (RcppDevice device in devices)
            {
                new ValueForwarderLoadTask(this, device, hashTable, OnForwarderValueLoaded);
            }

            EndLoad();
        }

        /// <summary>
        /// Returns without counting the reply while the control is frozen, so InitGUI is not
        /// reached from this load.
        /// </summary>
        protected void OnForwarderValueLoaded(IDevice device, ValueForwarderEventArgs eArgs)
        {
            if (State == ControlState.Freeze)
            {
                return;
            }

            // Used only when the device returns a non-empty options block. Otherwise the
            // platform-based values below replace them.
            uint maxUserNameLength = 19;
            uint maxPasswordLength = 19;
            bool passwordUserSupport = true;

            RcpPlusValue rcpPlusValue = device.GetDeviceValue(RcpPlusValue.GetRcppTagCode(OpCode.ConfAdvUserOptions));
            ConfAdvUserOptions configAdvUserOptions = null;
            byte[] configAdvUserOptionsData;
            if (rcpPlusValue != null)
            {
                configAdvUserOptionsData = rcpPlusValue.GetByteArray(0);
                if (configAdvUserOptionsData != null && configAdvUserOptionsData.Length > 0)
                {
                    configAdvUserOptions = new ConfAdvUserOptions(configAdvUserOptionsData);
                    maxUserNameLength = configAdvUserOptions.MaxUserNameLength;
                    maxPasswordLength = configAdvUserOptions.MaxPasswordLength;
                    passwordUserSupport = configAdvUserOptions.PasswordUserSupport;
                }
            }

            if (configAdvUserOptions == null)
            {
                // Platforms ordered below DEC get 19 for both limits, and DEC or later gets 31.
                // Example: a DEC device with no options data is limited to 31 characters for user
                // name and password.
                int defaultPasswordLength = device.TypeInfo.Platform < DTPlatform.DEC ? 19 : 31;
                maxUserNameLength = (uint)defaultPasswordLength;
                maxPasswordLength = (uint)defaultPasswordLength;
                passwordUserSupport = true;
            }

            // Every reply adds one value to each container. This is how InitGUI can tell whether
            // all devices replied and which limit is the smallest.
            m_maxUserNameLength.Value = maxUserNameLength;
            m_maxPasswordLength.Value = maxPasswordLength;
            m_passwordUserSupport.Value = passwordUserSupport;

            if (++ReceivedCount == RequestCount)
            {
                InitGUI();
            }
        }

        /// <summary>
        /// All inputs are disabled first, so nothing can change while the steps run. Every device
        /// then gets its steps in run order: the initial password first when needed, then the step
        /// that attaches it.
        /// </summary>
        public override void SaveValues()
        {
            GetSlave(CIDs.User).AlwaysDisabled = true;
            GetSlave(CIDs.Password).AlwaysDisabled = true;
            GetSlave(CIDs.Group).AlwaysDisabled = true;
            GetSlave(CIDs.AddToSystem).AlwaysDisabled = true;
            GetSlave(CIDs.SetInitialPasswordOnly).AlwaysDisabled = true;

            var ctrlInfo = GetSlave(CIDs.Info);
            var user = GetSlave(CIDs.User).ValueString;
            var pass = GetSlave(CIDs.Password).ValueString;
            var multiple = GetSlave(CIDs.Password).MultipleValue;

            // In CBS mode only the password is copied to the devices and the user name stays
            // unset. ProcessTask therefore writes initial passwords with its default user name.
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
            {
                // Stores the entered credentials in the password vault under a fixed entry name.
                PasswordVault.Set("Add device to system", new NetworkCredential(user, pass));
                foreach (var device in m_deviceTasks)
                {
                    device.Key.URL.Password = pass;
                    device.Value.Password = pass.SecureString(false);
                    if (device.Value.InitPassword)
                    {
                        device.Value.Tasks.Add(TaskEn.SetInitialPassword);
                    }

                    device.Value.Tasks.Add(TaskEn.AddToCBS);
                }
            }
            else
            {
                var group = string.Empty;
                if (!m_setInitialPasswordOnly)
                {
                    if (m_groupConfigInfo == null)
                    {
                        m_groupConfigInfo = new ConfigInfo(SystemConfigCollection.RootSystemConfig, "", -1);
                    }

                    // Checks the license against the chosen target before anything is queued. On a
                    // shortage the status shows a warning and no step starts.
                    if (!Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceTools.EnoughLicensedChannels(m_deviceTasks.Keys, true, m_groupConfigInfo.SystemConfig))
                    {
                        ctrlInfo.SetAttribute("icon", "exclamation");
                        ctrlInfo.ValueString = tr("Not enough licensed channels");
                        return;
                    }
                    else
                    {
                        // Server targets keep an empty group. Targets with device groups use the
                        // group ID, and all others turn the dialog path into the stored form.
                        // Example: "Site>Floor 1" becomes "Site|Floor 1".
                        if (m_groupConfigInfo.SystemConfig.Type != SCDBType.Server)
                        {
                            if (m_groupConfigInfo.SystemConfig.SupportDeviceGroups)
                            {
                                group = m_groupConfigInfo.GroupID;
                            }
                            else
                            {
                                group = ConfigsList.GetDbFormat(m_groupConfigInfo.Path);
                            }
                        }
                    }
                }

                foreach (var device in m_deviceTasks)
                {
                    var theDevice = device.Key as IDeviceBase;
                    theDevice.URL.Username = user;
                    theDevice.URL.Password = pass;
                    device.Value.UserName = user;
                    device.Value.Password = pass.SecureString(false);
                    device.Value.Group = group;
                    if (device.Value.InitPassword)
                    {
                        device.Value.Tasks.Add(TaskEn.SetInitialPassword);
                    }

                    // Attached devices only get their stored URL updated. New devices are created
                    // through a DeviceCreator.
                    device.Value.Tasks.Add(device.Value.IsAttached ? TaskEn.UpdateInLocal : TaskEn.AddToLocal);
                }
            }
            // With m_setInitialPasswordOnly and no target chosen, m_groupConfigInfo stays null.
            // That is never reached, because ProcessTask drops the local steps before they run.
            StartTasks();
        }

        /// <summary>
        /// Clears all per-run state, including CmCBS subscriptions, so a new selection starts with
        /// empty queues and no batch running.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            m_maxPasswordLength.Reset();
            m_maxUserNameLength.Reset();
            m_passwordUserSupport.Reset();
            m_deviceTasks.Clear();
            m_deviceCreator.Clear();

            m_editTargetGroupDialog = null;
            m_configList = null;
            m_groupConfigInfo = null;
            if (m_cmCBS != null)
            {
                m_cmCBS.dbchanged -= OnCmCBS_changedEvent;
                m_cmCBS = null;
            }
            m_readyForAddToCBS.Clear();
            m_addtoCBSRunning = false;
            m_setInitialPasswordOnly = false;
        }

        /// <summary>
        /// Only stores the flag. Steps already running still finish, and their callbacks then
        /// return early.
        /// </summary>
        public override void Freeze(bool on)
        {
            m_freeze = on;
        }

        /// <summary>
        /// Looks up the translation under this class's name as context.
        /// </summary>
        private static string tr(string text)
        {
            return Britetec.Translator.Translate("CmAddDeviceToSystem", text);
        }

        #region cm methods

        /// <summary>
        /// Disables every registered field, shows the loading text and hides the password policy.
        /// InitGUI enables the fields again one by one.
        /// </summary>
        void BlockGui()
        {
            foreach (var ctrl in m_registeredControlsByKey.Values)
            {
                ctrl.AlwaysDisabled = true;
            }

            var info = GetSlave(CIDs.Info);
            var passPolicy = GetSlave(CIDs.PasswordPolicy);
            info.SetAttribute("icon", "information");
            info.ValueString = LiveCompare.LoadingText;
            passPolicy.Visible = false;
        }

        /// <summary>
        /// Counts devices that are new, already attached, in forced-password mode or without CBS
        /// support, and creates their task entries. It also sets field visibility, length limits
        /// and the button caption from these counts. If password authentication is rejected it
        /// returns before any task entry is created, leaving m_deviceTasks empty.
        /// </summary>
        void InitGUI()
        {
            var slaveUrl = GetSlave(CIDs.URL);
            var slaveUser = GetSlave(CIDs.User);
            var slavePassword = GetSlave(CIDs.Password);
            var slavePwP = slavePassword as DynPasswordEdit;
            var slaveGroup = GetSlave(CIDs.Group);
            var slaveInfo = GetSlave(CIDs.Info);
            var slavePasswordPolicy = GetSlave(CIDs.PasswordPolicy);
            var slaveAddToSystem = GetSlave(CIDs.AddToSystem);
            var passwordPolicy = slavePasswordPolicy as DynPasswordPolicy;
            StringValueContainer groupPath = new StringValueContainer();

            StringBuilder sbDeviceState = new StringBuilder();

            int cntInForcePwdMode = 0;
            int cntNew = 0;
            int cntExist = 0;
            int unsupportedCBS = 0;
            bool needLogin = false;
            bool showUserName = true;
            bool showPassword = true;
            bool enableUserName = true;
            bool enablePassword = true;
            bool enableGroup = true;
            bool showGroup = true;
            bool enableEditGroup = true;
            bool showEditGroup = true;
            int cntLocal = Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => d is RcppDevice);
            int cntConfAdvUserOptionsSupported = Info.IDynParentControl.IResourceView.Targets.Devices.Count(d => IsConfAdvUserOptionsSupported(d));

            string sDeviceAlreadyAttached = tr("Device is attached to system");
            string sSomeDevicesAlreadyAttached = tr("Some devices are already attached to system");
            string sAllDevicesAlreadyAttached = tr("All devices are already attached to system");
            string sInFactoryState = tr("Some devices are in factory default state");
            string sUnsupportedByRP = tr("Some device(s) are not supported by Remote Portal");

            if (cntConfAdvUserOptionsSupported > 0)
            {
                // Rejects the selection when the collected support flag is false or differs
                // between devices.
                if ((m_passwordUserSupport.ValueCount > 0 && m_passwordUserSupport.Value == false) ||
                    m_passwordUserSupport.MultipleValue)
                {
                    AddErrorMessage(tr("Not all selected devices support password authentication"));
                    SetErrorMessageInGroup(ParentControl);
                    return;
                }
            }

            slaveAddToSystem.AlwaysDisabled = false;

            ISystemConfig rootConfig = SystemConfigCollection.RootSystemConfig;

            // Each field gets one value per device, which lets it show mixed values. The user name
            // falls back to "service", and the password always starts empty.
            foreach (IDevice device in Info.IDynParentControl.IResourceView.Targets.Devices)
            {
                slaveUrl.AddValue("", device.URL.URL);
                slaveUser.AddValue("",
                                   string.IsNullOrEmpty(device.URL.Username)
                                       ? "service"
                                       : device.URL.Username);
                slavePassword.AddValue("", "");

                // Looks the device up by URL ID first and by MAC address second. A device found
                // either way counts as already attached.
                SCDevice scDevice = rootConfig.GetDeviceByUrlID(device.URL.ID);
                if (scDevice == null)
                {
                    scDevice = rootConfig.GetDeviceByMAC(device.MacAddress);
                }

                if (scDevice != null)
                {
                    // With device groups the stored group is an ID, which is turned into the
                    // group's name here. An unknown ID shows as empty.
                    var group = scDevice.Group;
                    if (rootConfig.SupportDeviceGroups && rootConfig.SCDeviceGroupCollection != null)
                    {
                        group = rootConfig.SCDeviceGroupCollection.GetGroup(scDevice.Group)?.Name ?? string.Empty;
                    }

                    groupPath.Value = group ?? string.Empty;
                    cntExist++;
                }
                else
                {
                    cntNew++;
                }

                var supportCBS = DynLayoutTools.DevSupportCBS(device);
                if (!supportCBS)
                {
                    unsupportedCBS++;
                }

                // In CBS mode, devices without CBS support get no task entry. Elsewhere every
                // selected device gets one.
                if (rootConfig.Type != SCDBType.CBS || supportCBS)
                {
                    if (device.Capabilities.IsInForcePwdMode)
                    {
                        cntInForcePwdMode++;
                    }

                    m_deviceTasks.Add(device, new DeviceTaskCollection(device.Capabilities.IsInForcePwdMode, scDevice != null));
                }
            }

            // A password must be entered and confirmed only when some device is in forced-password
            // mode and at least one device is new. Example: one attached factory-new device plus
            // one new ordinary device still sets needLogin.
            if (cntInForcePwdMode > 0)
            {
                AppendInfoText(sbDeviceState, sInFactoryState);
                if (cntNew > 0)
                {
                    needLogin = true;
                }
            }

            // A single attached device gets the singular text even when it is the whole selection.
            // Otherwise "all" is used when every device is attached and "some" when only part of
            // them are.
            if (cntExist > 0)
            {
                string info = sSomeDevicesAlreadyAttached;
                if (cntExist == 1)
                {
                    info = sDeviceAlreadyAttached;
                }
                else
                if (cntExist == Info.IDynParentControl.IResourceView.Targets.Devices.Count())
                {
                    info = sAllDevicesAlreadyAttached;
                }

                AppendInfoText(sbDeviceState, info);
            }

            // If any device lacks CBS support in CBS mode, the credential and group fields are
            // hidden and disabled, and the reason is added to the info text.
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS && unsupportedCBS > 0)
            {
                enableUserName = false;
                enableGroup = false;
                enableEditGroup = false;
                enablePassword = false;
                showUserName = false;
                showGroup = false;
                showEditGroup = false;
                showPassword = false;
                AppendInfoText(sbDeviceState, sUnsupportedByRP);
            }

            // Without any RcppDevice both limits are 31. With any RcppDevice the password limit
            // drops to 19, unless every one of them supports and reported the options, in which
            // case the smallest reported value is used. Example: two devices reporting 31 and 63
            // allow 31 characters.
            UInt32 minPasswordLength = 31;
            UInt32 minUserNameLength = 31;
            if (cntLocal > 0)
            {
                minPasswordLength = 19;
                if (cntConfAdvUserOptionsSupported == cntLocal && m_maxPasswordLength.ValueCount == cntLocal)
                {
                    minPasswordLength = m_maxPasswordLength.ValueMin;
                }

                if (cntConfAdvUserOptionsSupported == cntLocal && m_maxUserNameLength.ValueCount == cntLocal)
                {
                    minUserNameLength = m_maxUserNameLength.ValueMin;
                }
            }

            slaveUser.SetAttribute("maxval", minUserNameLength.ToString());
            // The confirm-password entry follows needLogin, so it is only asked for when a first
            // password is being set.
            slavePassword.SetAttribute("ConfirmPassword", needLogin.ToString());
            slavePassword.SetAttribute("maxval", minPasswordLength.ToString());

            // password policy
            slavePasswordPolicy.Visible = needLogin;
            GetSlave(CIDs.SetInitialPasswordOnly).Visible = needLogin;
            // The policy check is switched on only when a first password is required, and the
            // policy panel is tied to the password field.
            if (slavePwP != null && passwordPolicy != null && needLogin)
            {
                slavePwP.DControl.PolicyCheckEnabled = true;
                passwordPolicy.DControl.Init(slavePwP, InvalidStatus.New, PolicyCheck.New);
            }
            slaveUser.Visible = showUserName;
            slaveUser.AlwaysDisabled = enableUserName == false;
            if (string.IsNullOrEmpty(slaveUser.ValueString))
            {
                slaveUser.ValueString = "service";
            }

            slavePassword.Visible = showPassword;
            slavePassword.AlwaysDisabled = enablePassword == false;
            slaveGroup.Visible = showGroup;
            slaveGroup.AlwaysDisabled = !enableGroup;
            // Devices in different groups show the "multiple" text instead of a single group.
            if (groupPath.MultipleValue)
            {
                slaveGroup.ValueString = Translations.Multiple;
            }
            else
            {
                slaveGroup.ValueString = groupPath.Value ?? string.Empty;
            }

            if (m_ctrlEditGroup != null)
            {
                m_ctrlEditGroup.Visible = showEditGroup;
                m_ctrlEditGroup.Enabled = enableEditGroup;
            }

            slaveInfo.SetAttribute("icon", sbDeviceState.Length > 0 ? "information" : "none");
            slaveInfo.ValueString = sbDeviceState.ToString();

            // Example for the caption: three devices with one already attached get "Add to/update
            // in system". cntExist plus cntNew always equals the total, so an empty selection
            // matches no branch.
            var conditionAddToSystem = true;
            if (SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS && unsupportedCBS > 0)
            {
                conditionAddToSystem = false;
            }

            var totalDevices = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
            if (cntExist == totalDevices && cntExist > 0)
            {
                slaveAddToSystem.SetAttribute("name", tr("Update in system"));
            }
            else
            if (cntExist > 0 && cntNew > 0)
            {
                slaveAddToSystem.SetAttribute("name", tr("Add to/update in system"));
            }
            else
            if (cntExist == 0 && cntNew > 0)
            {
                slaveAddToSystem.SetAttribute("name", tr("Add to system"));
            }

            slaveAddToSystem.Visible = conditionAddToSystem;

            // Sets the initial enabled state of both buttons for the still empty password.
            UpdateSetInitialPasswordOnlyState();

            SendEventValueReceived();
        }

        /// <summary>
        /// The password counts as invalid when the field is missing, disabled, hidden, empty or
        /// rejected by its policy, and SetInitialPasswordOnly is then disabled. AddToSystem is
        /// blocked by an invalid password only when a queued device is in forced-password mode.
        /// Otherwise it stays usable even with an empty password.
        /// </summary>
        void UpdateSetInitialPasswordOnlyState()
        {
            var slavePassword = GetSlave(CIDs.Password);
            var slavePwP = slavePassword as DynPasswordEdit;

            var invalidPassword = slavePwP == null
                || slavePwP.AlwaysDisabled
                || !slavePwP.Visible
                || string.IsNullOrEmpty(slavePwP.ValueString)
                || !slavePwP.DControl.IsValid(out InvalidStatus invalidStatus, out PolicyCheck policyCheck);

            var slaveInitialPassword = GetSlave(CIDs.SetInitialPasswordOnly);
            slaveInitialPassword.AlwaysDisabled = invalidPassword;

            bool mustSetInitialPasswordOnly = m_deviceTasks.Any(device => device.Key.Capabilities.IsInForcePwdMode);
            var slaveAddToSystem = GetSlave(CIDs.AddToSystem);
            slaveAddToSystem.AlwaysDisabled = mustSetInitialPasswordOnly ? invalidPassword : false;
        }

        /// <summary>
        /// Returns null for a device that is not part of the current run, for example after Reset.
        /// </summary>
        private DeviceTaskCollection GetDeviceTask(IDevice device)
        {
            DeviceTaskCollection taskCollection = null;
            if (m_deviceTasks.TryGetValue(device, out taskCollection))
            {
                return taskCollection;
            }

            return null;
        }

        /// <summary>
        /// Pool IDs below zero mean no pool and leave the creator's value unchanged. Server targets
        /// get recording flag 1 and all others 0. Does nothing when dc is null, but ci must not be
        /// null when dc is given.
        /// </summary>
        static public void SetDeviceCreator(DeviceCreator dc, ConfigInfo ci)
        {
            if (dc != null)
            {
                if (ci.PoolID >= 0)
                {
                    dc.PoolID = ci.PoolID;
                }
                if (ci.SystemConfig is SystemConfigServer)
                {
                    dc.RecordingFlag = 1;
                }
                else
                {
                    dc.RecordingFlag = 0;
                }
            }
        }

        /// <summary>
        /// Devices still queued are the total minus the done and failed ones. Example: five
        /// devices, two done and one failed give two remaining. Any failure puts the control into
        /// the error state and clears its change flag.
        /// </summary>
        private void SetStatus()
        {
            int cntError = m_deviceTasks.Where(d => d.Value.Error).Count();
            int cntDone = m_deviceTasks.Where(d => d.Value.Done).Count();
            var slaveInfo = GetSlave(CIDs.Info);
            slaveInfo.ValueString = tr("Devices successfully attached:") + " " + cntDone.ToString() + "\r\n" + tr("Not attached:") + " " + cntError.ToString() + "\r\n" + tr("Remaining for allocation:") + " " + (m_deviceTasks.Count - cntDone - cntError).ToString();

            if (cntError > 0)
            {
                IsValueChanged = false;
                SetState(ControlState.Error);
            }
        }

        /// <summary>
        /// Detaches from CmCBS and marks the CBS step as failed for every device, so the whole
        /// batch is reported as not attached.
        /// </summary>
        private void SetAddToCBSError()
        {
            if (m_cmCBS != null)
            {
                m_cmCBS.dbchanged -= OnCmCBS_changedEvent;
                m_cmCBS = null;
            }
            foreach (var device in m_deviceTasks)
            {
                device.Value.TaskFinished(TaskEn.AddToCBS, false);
            }
            SetStatus();
        }


        /// <summary>
        /// Puts a line break only between entries, never before the first one.
        /// </summary>
        private void AppendInfoText(StringBuilder sb, string text)
        {
            if (sb.Length > 0)
            {
                sb.Append("\r\n");
            }
            sb.Append(text);
        }

        /// <summary>
        /// Runs only once per run. It passes the full device list to CmCBS, subscribes to its
        /// events and loads its values, whose "ValuesReceived" event continues the chain in
        /// OnCmCBS_changedEvent.
        /// </summary>
        private void AddDevicesToCBS()
        {
            if (m_addtoCBSRunning)
                return;

            m_addtoCBSRunning = true;
            if (m_cmCBS == null)
            {
                var control = GetControl("CBS", "cmcbs");
                if (control != null)
                {
                    m_cmCBS = (CmCBS)control;
                }
            }

            if (m_cmCBS == null)
                return;

            m_cmCBS.Set("devices", m_deviceTasks.Keys.ToList());
            m_cmCBS.dbchanged += OnCmCBS_changedEvent;
            m_cmCBS.IsControlLocked = false;
            m_cmCBS.LoadValues();
        }
        #endregion

        #region edit target group dialog functions

        /// <summary>
        /// Shows a modal dialog whose right edge sits at the cursor and whose top is 90 pixels
        /// above it, with the combo filled by ConfigsList. On OK it takes the ConfigInfo from the
        /// item's Tag first, which only device-group entries have. Otherwise it looks up the
        /// entered text. A cancel keeps the previous target.
        /// </summary>
        void EditTargetGroup()
        {
            m_editTargetGroupDialog = new ComboBoxDialog(null, tr("Set target group"), tr("Group"));
            m_editTargetGroupDialog.TopMost = true;
            m_editTargetGroupDialog.StartPosition = FormStartPosition.Manual;
            m_editTargetGroupDialog.Width = 600;
            m_editTargetGroupDialog.Location = new Point(Cursor.Position.X - m_editTargetGroupDialog.Width, Cursor.Position.Y - 90);
            m_configList = new ConfigsList(m_editTargetGroupDialog.ComboBox);

            m_editTargetGroupDialog.ComboBox.Sorted = true;
            m_editTargetGroupDialog.ComboBox.SelectedIndexChanged += new EventHandler(m_comboBoxGroup_SelectedIndexChanged);

            EditTargetGroupDialogSetListStyle();

            if (m_editTargetGroupDialog.ShowDialog() == DialogResult.OK)
            {
                var cbi = m_editTargetGroupDialog.ComboBox.SelectedItem as ComboBoxItem;
                if (cbi != null && cbi.Tag != null)
                {
                    m_groupConfigInfo = cbi.Tag as ConfigInfo;
                }
                else
                {
                    m_groupConfigInfo = m_configList.GetConfigInfo(m_editTargetGroupDialog.ComboBox.Text);
                }
            }

            if (m_groupConfigInfo != null)
            {
                // Server targets show the combo text. All others show the ConfigInfo path, which
                // is later turned into the stored group.
                if (m_groupConfigInfo.SystemConfig.Type == SCDBType.Server)
                {
                    GetSlave(CIDs.Group).ValueString = m_editTargetGroupDialog.ComboBox.Text;
                }
                else
                {
                    GetSlave(CIDs.Group).ValueString = m_groupConfigInfo.Path;
                }
            }
            // The handler is removed and the dialog disposed, so no selection event reaches a
            // dialog that is gone.
            m_editTargetGroupDialog.ComboBox.SelectedIndexChanged -= new EventHandler(m_comboBoxGroup_SelectedIndexChanged);
            m_editTargetGroupDialog.Dispose();
            m_editTargetGroupDialog = null;
            m_configList = null;
        }

        /// <summary>
        /// Defers the style update with BeginInvoke until the selection change has finished. It is
        /// skipped while the dialog has no window handle.
        /// </summary>
        private void m_comboBoxGroup_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_editTargetGroupDialog == null)
            {
                return;
            }

            if (!m_editTargetGroupDialog.IsHandleCreated)
            {
                return;
            }

            m_editTargetGroupDialog.BeginInvoke(new Action(EditTargetGroupDialogSetListStyle), null);
        }

        /// <summary>
        /// Enables OK on every selection and switches the combo between editable and list-only
        /// style.
        /// </summary>
        private void EditTargetGroupDialogSetListStyle()
        {
            if (m_editTargetGroupDialog == null)
            {
                return;
            }

            m_editTargetGroupDialog.ButtonOK.Enabled = true;
            ConfigsList.SetListStyle(m_editTargetGroupDialog.ComboBox);
        }
        #endregion

        /// <summary>
        /// Starts only the first step of each device and refreshes the status after each one. The
        /// remaining steps are run by CheckTask when each completion arrives.
        /// </summary>
        private void StartTasks()
        {
            if (m_freeze)
            {
                return;
            }

            if (m_setInitialPasswordOnly)
            {
                GetSlave(CIDs.Info).ValueString = tr("Setting  user name and password...");
            }
            else
            {
                GetSlave(CIDs.Info).ValueString = tr("Attaching devices to system...");
            }

            CmLog.Log(LoggingType.Info, FormattableString.Invariant($"CmAddDeviceToSystem: Starting tasks for {m_deviceTasks.Count} device(s)"));

            foreach (var deviceTasks in m_deviceTasks)
            {
                ProcessTask(deviceTasks.Key, deviceTasks.Value);
                SetStatus();
            }
        }

        /// <summary>
        /// Devices that are empty, done or failed are skipped. In initial-password-only mode every
        /// other step is marked as succeeded first. Example: [SetInitialPassword, AddToLocal]
        /// becomes [SetInitialPassword], while [AddToLocal] becomes Done at once and counts as
        /// attached.
        /// </summary>
        private void ProcessTask(IDevice device, DeviceTaskCollection taskCollection)
        {
            if (taskCollection.Tasks.Count == 0 || taskCollection.Done || taskCollection.Error)
            {
                return;
            }

            if (m_setInitialPasswordOnly)
            {
                foreach (var task in taskCollection.Tasks.Where(t => t != TaskEn.SetInitialPassword).ToList())
                {
                    taskCollection.TaskFinished(task, true);
                }

                if (taskCollection.Done)
                    return;
            }

            var deviceInfo = device.URL.ID + " (" + device.Name + ")";
            // Only the head step runs here. Each completion path calls CheckTask, which comes back
            // here for the next one.
            switch (taskCollection.Tasks[0])
            {
                case TaskEn.SetInitialPassword:
                {
                    CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Setting initial password for device: " + deviceInfo);
                    ConfAdvUserSettings confAdvUserSettings = new ConfAdvUserSettings();
                    // Without a stored user name, storage-manager devices get "srvadmin" and all
                    // others "service". This default is always used in CBS mode, because that path
                    // sets no user name.
                    var userName = string.IsNullOrEmpty(taskCollection.UserName)
                        ? Britetec.VidosLite.ConfigManager.Resources.Devices.RcppDevice.IsStorageManagerFamilyT(device.Type) ? "srvadmin" : "service"
                        : taskCollection.UserName;
                    confAdvUserSettings.UserName = userName;
                    confAdvUserSettings.UserPassword = taskCollection.Password;
                    confAdvUserSettings.UserGroup = ConfAdvUserSettings.UserGroupsEn.Service;
                    confAdvUserSettings.UserType = ConfAdvUserSettings.UserTypeEn.Password;
                    confAdvUserSettings.SyncNeeded = true;
                    // The write completes asynchronously. Its reply is matched to the device in
                    // OnDevice_ValueResponse, which finishes the step.
                    ValueOptions vo = GetValueOptions(OnDevice_ValueResponse, confAdvUserSettings);
                    device.WriteDeviceValue(OpCode.ConfAdvUserSettings, 0, confAdvUserSettings.GetArray(), vo);
                    break;
                }

                case TaskEn.AddToLocal:
                {
                    CmLog.Log(LoggingType.Info, FormattableString.Invariant($"CmAddDeviceToSystem: Adding device to local system: {deviceInfo}, Group: {taskCollection.Group}"));
                    // Needs m_groupConfigInfo. SaveValues always sets it outside
                    // initial-password-only mode, and in that mode this step never gets here.
                    var dc = new DeviceCreator(m_groupConfigInfo.SystemConfig.ID, device, taskCollection.Group, 0, false);
                    SetDeviceCreator(dc, m_groupConfigInfo);
                    lock (m_deviceCreator)
                    {
                        m_deviceCreator.Add(dc);
                    }

                    // Subscribes before Start, so a creator that finishes quickly still reports
                    // back.
                    dc.completed += CreateDeviceFinishedInvoke;
                    dc.Start();
                    break;
                }

                // Runs synchronously. It finds the stored device again by URL ID or MAC address
                // and fails the step if it has disappeared. Otherwise it writes the URL with the
                // new credentials.
                case TaskEn.UpdateInLocal:
                {
                    CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Updating device in local system: " + deviceInfo);
                    var config = SystemConfigCollection.RootSystemConfig;
                    var scDevice = config.GetDeviceByUrlID(device.URL.ID);
                    if (scDevice == null)
                    {
                        scDevice = config.GetDeviceByMAC(device.MacAddress);
                    }

                    if (scDevice == null)
                    {
                        CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error updating device - device not found in system: " + deviceInfo);
                        taskCollection.TaskFinished(TaskEn.UpdateInLocal, false);
                        CheckTask(device);
                        return;
                    }

                    var updateableURL = scDevice.UpdatableURL;
                    updateableURL.Username = taskCollection.UserName;
                    updateableURL.SecurePassword = taskCollection.Password;
                    var success = false;
                    // Use hands the composed URL string to the callback. An ordinal match with the
                    // stored attribute counts as success without writing anything.
                    updateableURL.Use(u =>
                    {
                        var path = $"/system/devices/device[@id='{scDevice.ID}']/url";
                        var attr = config.GetValue(path, string.Empty);
                        if (u.Equals(attr, StringComparison.Ordinal))
                        {
                            CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Device URL is already up to date: " + deviceInfo);
                            success = true;
                            return;
                        }

                        success = config.SetValue(path, u);
                    });
                    if (success)
                    {
                        CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Successfully updated device in local system: " + deviceInfo);
                    }
                    else
                    {
                        CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error updating device in local system: " + deviceInfo);
                    }
                    taskCollection.TaskFinished(TaskEn.UpdateInLocal, success);
                    CheckTask(device);
                    break;
                }

                // Example with three devices: the first two are only recorded, and the third
                // starts one batch for all of them. The set is cleared before starting, so it can
                // be filled again.
                case TaskEn.AddToCBS:
                {
                    CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Preparing device for CBS attachment: " + deviceInfo);
                    m_readyForAddToCBS.Add(device);
                    // we attach all devices together
                    if (m_readyForAddToCBS.Count > 0 && m_readyForAddToCBS.Count == m_deviceTasks.Count && !m_addtoCBSRunning)
                    {
                        m_readyForAddToCBS.Clear();
                        AddDevicesToCBS();
                    }
                    break;
                }
            };
        }

        /// <summary>
        /// After a completed step, runs the device's next step and refreshes the status. The saved
        /// event and the log of all steps happen once every device has succeeded or failed. In CBS
        /// mode this is followed by reconnecting the root configuration.
        /// </summary>
        void CheckTask(IDevice device)
        {
            if (m_freeze)
            {
                return;
            }

            DeviceTaskCollection taskCollection = null;
            if (!m_deviceTasks.TryGetValue(device, out taskCollection))
            {
                return;
            }

            ProcessTask(device, taskCollection);
            var done = m_deviceTasks.Where(d => d.Value.Done).Count();
            SetStatus();
            if (done + m_deviceTasks.Where(d => d.Value.Error).Count() == m_deviceTasks.Count)
            {
                IsValueChanged = false;
                SendEventValueSaved();

                // all tasks completed
                var errorCount = m_deviceTasks.Where(d => d.Value.Error).Count();
                CmLog.Log(LoggingType.Info, FormattableString.Invariant($"CmAddDeviceToSystem: All tasks completed. Total: {m_deviceTasks.Count}, Successful: {done}, Errors: {errorCount}"));

                if (!m_setInitialPasswordOnly && SystemConfigCollection.RootSystemConfig.Type == SCDBType.CBS)
                {
                    SystemConfigCollection.RootSystemConfig.Connect();
                }
            }
        }

        void OnEditGroup_ButtonClicked(ButtonInfo obj)
        {
            EditTargetGroup();
        }

        /// <summary>
        /// Re-enters itself on the UI thread through Info.Sync. Completions that arrive without a
        /// sync object or while frozen are dropped.
        /// </summary>
        void CreateDeviceFinishedInvoke(DeviceCreator dc, DCEventArgs e)
        {
            if (m_freeze || Info.Sync == null)
            {
                return;
            }

            if (Info.Sync.InvokeRequired)
            {
                Info.Sync.BeginInvoke(new Action(() => CreateDeviceFinishedInvoke(dc, e)));
                return;
            }

            // The creator is unsubscribed, disconnected and removed under the same lock it was
            // added with.
            dc.completed -= CreateDeviceFinishedInvoke;
            dc.DisconnectEvents();
            lock (m_deviceCreator)
            {
                if (m_deviceCreator.Contains(dc))
                {
                    m_deviceCreator.Remove(dc);
                }
            }

            var taskCollection = GetDeviceTask(dc.Device);
            // Values are reloaded whether or not the device was created, and storage-manager
            // devices also get their server configuration connected. This happens even when the
            // run has since been reset.
            dc.Device.LoadInitialValues(LoadInitialValuesMode.All);

            if (dc.Device.IsStorageManagerFamily)
            {
                var config = SystemConfigCollection.GetCreateConfigServer(dc.Device);
                if (config != null && config.IsDBOpen == false)
                {
                    config.ConnectAsync();
                }
            }

            if (taskCollection == null)
            {
                return;
            }

            if (e.Success)
            {
                CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Device successfully added to local system: " + dc.Device.URL.ID);
            }
            else
            {
                CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error adding device to local system: " + dc.Device.URL.ID + ". " + e.ErrorMessage);
            }

            // Records the result and goes on with the device's next step, if any.
            taskCollection.TaskFinished(TaskEn.AddToLocal, e.Success);
            CheckTask(dc.Device);
        }

        /// <summary>
        /// Handles only replies with the id checked below. Replies for devices outside the run are
        /// ignored.
        /// </summary>
        void OnDevice_ValueResponse(string id, object val, ValueOptions vo)
        {
            if (m_freeze)
            {
                return;
            }

            var taskCollection = GetDeviceTask(vo.Device);
            if (taskCollection == null)
            {
                return;
            }

            switch (id)
            {
                case "rcpp:0BDA0C31n0":
                {
                    if (vo.Error == false)
                    {
                        CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Initial password successfully set for device: " + vo.Device.URL.ID);
                        ConfDeviceCapabilities defaultCapabilities;
                        // Clears the cached forced-password flag, so later checks in
                        // UpdateSetInitialPasswordOnlyState no longer treat the device as
                        // factory-new.
                        if (vo.Device.Capabilities.TryGetRcpp(out defaultCapabilities))
                        {
                            defaultCapabilities.IsInForcePwdMode = false;
                        }
                        // The device is disconnected after its password changes. In
                        // initial-password-only mode its values are also reloaded, since no later
                        // step follows.
                        vo.Device.Disconnect();
                        if (m_setInitialPasswordOnly)
                        {
                            vo.Device.LoadInitialValues(LoadInitialValuesMode.All);
                        }
                    }
                    else
                    {
                        CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error setting initial password for device: " + vo.Device.URL.ID + ". " + vo.ErrorMessage);
                    }
                    taskCollection.TaskFinished(TaskEn.SetInitialPassword, !vo.Error);
                    CheckTask(vo.Device);

                    break;
                }
            }
        }

        /// <summary>
        /// The CBS chain runs in this order: values received, socket-knocker check, optional save,
        /// credential write, then status reports. A false result at either value stage fails the
        /// whole batch through SetAddToCBSError.
        /// </summary>
        void OnCmCBS_changedEvent(string name, object value)
        {
            if (m_freeze)
            {
                return;
            }

            switch (name)
            {
                case "ValuesReceived":
                {
                    if (GuardedConvert.ToBoolean(value) == false)
                    {
                        CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error receiving CBS values");
                        SetAddToCBSError();
                    }
                    else
                    {
                        CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: CBS values received successfully");
                        CheckSocketKnockerMode();
                    }
                    break;
                }
                case "ValuesSaved":
                {
                    if (GuardedConvert.ToBoolean(value) == false)
                    {
                        CmLog.Log(LoggingType.Error, "CmAddDeviceToSystem: Error saving CBS values");
                        SetAddToCBSError();
                    }
                    else
                    {
                        CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: CBS values saved successfully");
                        AttachDevicesToCBS();
                    }
                    break;
                }
                case "CbsStatus":
                {
                    if (value == null)
                        break;

                    // The value holds each device's raw status bytes.
                    CheckCbsStatus((Dictionary<IDevice, byte[]>)value);
                    break;
                }
            }
        }

        /// <summary>
        /// When every device reports mode 1 the chain goes straight on to attaching, and an empty
        /// collection counts as all on. Otherwise CmCBS saves its values, and its "ValuesSaved"
        /// event leads to AttachDevicesToCBS.
        /// </summary>
        private void CheckSocketKnockerMode()
        {
            if (m_cmCBS == null)
                return;

            var allDevicesAreSocketKnockerModeOn = true;
            foreach (var deviceValues in m_cmCBS.DeviceValueCollectionP)
            {
                if (deviceValues.Value.SocketKnockerMode != 1u)
                {
                    allDevicesAreSocketKnockerModeOn = false;
                    break;
                }
            }

            if (!allDevicesAreSocketKnockerModeOn)
            {
                CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Setting socket knocker mode to ON");
                m_cmCBS.SaveValues(); //turn all socket knocker mode ON
            }
            else
            {
                CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Socket knocker mode already ON, proceeding with CBS attachment");
                AttachDevicesToCBS();
            }
        }

        /// <summary>
        /// Takes the first vault credential whose user name matches the root configuration's user.
        /// With no user set, or no match, it asks for a password instead. Cancelling fails the
        /// whole batch.
        /// </summary>
        private void AttachDevicesToCBS()
        {
            CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Starting CBS device attachment process");
            NetworkCredential credentails = null;
            var credentialList = PasswordVault.GetAllDict("Remote Portal");
            var user = SystemConfigCollection.RootSystemConfig.User;
            if (!string.IsNullOrEmpty(user))
            {
                foreach (var c in credentialList)
                {
                    if (c.Value.UserName == user)
                    {
                        credentails = c.Value;
                        break;
                    }
                }
            }

            if (credentails == null)
            {
                var dlg = new StringInputDialog("", tr("Password"), tr("Password for Remote Portal"));
                dlg.PasswordChar = '*';
                dlg.TopMost = true;
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    dlg.Dispose();
                    CmLog.Log(LoggingType.Warning, FormattableString.Invariant($"CmAddDeviceToSystem: CBS attachment cancelled by user"));
                    SetAddToCBSError();
                    return;
                }
                credentails = new NetworkCredential(user, dlg.Value);
                dlg.Dispose();
            }

            // The payload is a leading 1 followed by each UTF-8 string with a zero terminator.
            // Example: user "ab" and password "xy" give 1,'a','b',0,'x','y',0, which is seven
            // bytes.
            var cbsInfo = new byte[][] { new byte[]{1}, ConvertArray.FromStringUTF8(credentails.UserName), new byte[]{0} ,
                                                        ConvertArray.FromStringUTF8(credentails.Password), new byte[]{0} };

            byte[] val = ConvertArray.Concat(cbsInfo);
            m_cmCBS.WriteRcppValue(OpCode.CbsStatus, 1, "IgnoreEvent", val);
            // From here on CmCBS raises "CbsStatus" events, which are handled in CheckCbsStatus.
            m_cmCBS.SendEventCbsStatus = true;
        }

        /// <summary>
        /// Entries for devices outside the run, and entries shorter than two bytes, are skipped.
        /// Each device is counted once per outcome: a success only while it is not Done, a failure
        /// only while it has no error. Example: status 2 with code 5 fails the device, while status
        /// 2 with code 1, or any other first byte, waits for a later report.
        /// </summary>
        private void CheckCbsStatus(Dictionary<IDevice, byte[]> cbsStatus)
        {
            if (m_freeze || cbsStatus == null || cbsStatus.Count == 0)
            {
                return;
            }

            foreach (var cbsInfoKeyValuePair in cbsStatus)
            {
                DeviceTaskCollection taskCollection = null;
                if (!m_deviceTasks.TryGetValue(cbsInfoKeyValuePair.Key, out taskCollection))
                {
                    continue;
                }

                var cbsInfo = cbsInfoKeyValuePair.Value;
                if (cbsInfo != null && cbsInfo.Length >= 2)
                {
                    var deviceInfo = cbsInfoKeyValuePair.Key.URL.ID + " (" + cbsInfoKeyValuePair.Key.Name + ")";
                    if (cbsInfo[0] == 0) // ok
                    {
                        if (!taskCollection.Done)
                        {
                            CmLog.Log(LoggingType.Info, "CmAddDeviceToSystem: Device successfully attached to CBS: " + deviceInfo);
                            taskCollection.TaskFinished(TaskEn.AddToCBS, true);
                            CheckTask(cbsInfoKeyValuePair.Key);
                        }
                    }
                    else if (cbsInfo[0] == 2 && (cbsInfo[1] > 1) && taskCollection.Error == false) // error | message
                    {
                        CmLog.Log(LoggingType.Error, FormattableString.Invariant($"CmAddDeviceToSystem: Error attaching device to CBS: {deviceInfo}. Status: {cbsInfo[0]}, Error code: {cbsInfo[1]}"));
                        taskCollection.TaskFinished(TaskEn.AddToCBS, false);
                        CheckTask(cbsInfoKeyValuePair.Key);
                    }
                }
            }
        }

        #region helper classes

        /// <summary>
        /// Describes one selectable target. The path form has an empty GroupID. The group form
        /// keeps pool −1 and has no path until AddDeviceGroups sets one.
        /// </summary>
        public class ConfigInfo
        {
            private ISystemConfig m_systemConfig = null;
            public string GroupID { get; set; } = "";

            /// <summary>
            /// −1 means no pool. SetDeviceCreator copies only values of zero or more.
            /// </summary>
            public int m_poolID = -1;
            private string m_path;

            public string Path
            {
                get { return m_path; }
                set { m_path = value; }
            }

            public ISystemConfig SystemConfig
            {
                get { return m_systemConfig; }
            }

            public int PoolID
            {
                get { return m_poolID; }
            }

            public ConfigInfo(ISystemConfig systemConfig, string path, int poolID)
            {
                m_systemConfig = systemConfig;
                m_path = path;
                m_poolID = poolID;
            }

            public ConfigInfo(ISystemConfig systemConfig, string groupID)
            {
                m_systemConfig = systemConfig;
                GroupID = groupID;
            }

        }

        /// <summary>
        /// Fills the combo and a map from text to ConfigInfo. AddPath uses the full display text as
        /// the key, so GetConfigInfo finds it from the combo text. AddDeviceGroups uses the bare
        /// path instead, which is why EditTargetGroup reads the item's Tag first.
        /// </summary>
        public class ConfigsList
        {
            ComboBox m_comboBoxGroup = null;
            Dictionary<string, CmAddDeviceToSystem.ConfigInfo> m_configInfos = new Dictionary<string, CmAddDeviceToSystem.ConfigInfo>();

            public ConfigsList(ComboBox comboBoxGroup)
            {
                m_comboBoxGroup = comboBoxGroup;
                foreach (var systemConfigServer in SystemConfigCollection.SystemDataServerDictionary.Values)
                {
                    // Read-only server configurations never appear as targets.
                    if (systemConfigServer == null || systemConfigServer.ReadOnly)
                        continue;

                    // Each pool gives one entry at the root path. A server without pools gives a
                    // single entry with no pool.
                    if (systemConfigServer.SCPoolCollection != null &&
                        systemConfigServer.SCPoolCollection.Count > 0)
                    {
                        foreach (SCPool scPool in systemConfigServer.SCPoolCollection.Elements)
                        {
                            AddPath(systemConfigServer, "", scPool);
                        }
                    }
                    else
                    {
                        AddPath(systemConfigServer, "", null);
                    }

                    if (systemConfigServer.SupportDeviceGroups)
                    {
                        foreach (var childGroup in systemConfigServer.SCDeviceGroupCollection.Elements)
                        {
                            AddDeviceGroups(systemConfigServer, childGroup, "");
                        }
                    }
                    else
                    {
                        foreach (SCDevice scDevice in systemConfigServer.SCDeviceCollection.Devices)
                        {
                            if (scDevice == null)
                            {
                                continue;
                            }

                            var cfgData = systemConfigServer.GetConfigFileRef();
                            if (cfgData == null || cfgData.GetElementAsNode("/system/devices/device[@id='" + scDevice.ID + "']") == null)
                            {
                                continue;
                            }

                            var theURL = scDevice.URL.URL;
                            if (scDevice.ID.Length == 0 || string.IsNullOrEmpty(theURL) || theURL == "0.0.0.0" || scDevice.Group.Length == 0)
                                continue;

                            char[] separators = { '|' };
                            string[] path = scDevice.Group.Split(separators);
                            string guiPath = "";
                            int pathIndex = 0;

                            SCPool scPool = null;
                            if (systemConfigServer.SupportPools && systemConfigServer.SCPoolCollection != null)
                            {
                                scPool = systemConfigServer.SCPoolCollection.GetPool(scDevice.PoolID);
                            }

                            // Adds every prefix of the device's group. Example: group "A|B" adds
                            // the root path "", then "A", then "A>B". Entries already present are
                            // skipped by AddPath.
                            while (true)
                            {
                                var guiPathConverted = GetGuiFormat(guiPath);
                                AddPath(systemConfigServer, guiPathConverted, scPool);
                                if (path.Length > pathIndex)
                                {
                                    guiPath = guiPath + "|" + path[pathIndex];
                                    ++pathIndex;
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // A writable root configuration adds an empty item. Selecting it switches the
                // combo to the editable style through SetListStyle.
                if (SystemConfigCollection.RootSystemConfig.ReadOnly == false)
                {
                    m_comboBoxGroup.Items.Add(new ComboBoxItem(""));
                }

                if (m_comboBoxGroup.Items.Count > 0)
                {
                    // Restores the last choice from the application configuration. FindString
                    // matches the first item that starts with the saved text, and index 0 is used
                    // when nothing matches.
                    string lastPath = Config.GetValue(Config.ConfigFile.AppConfig,
                                                      "/config/ConfigManager/General/AddDeviceToSystem/LastSelectedGroup", "");

                    if (lastPath.Length == 0)
                    {
                        m_comboBoxGroup.SelectedIndex = 0;
                    }
                    else
                    {
                        var foundIndex = m_comboBoxGroup.FindString(lastPath);
                        if (foundIndex >= 0)
                        {
                            m_comboBoxGroup.SelectedIndex = foundIndex;
                        }
                        else
                        {
                            m_comboBoxGroup.SelectedIndex = 0;
                        }
                    }
                }

                SetListStyle(m_comboBoxGroup);

                // Widens the drop-down to the longest item text measured in the combo's font.
                // Reading Handle creates the window handle if it does not exist yet.
                var maxWidth = 0f;
                using (var g = Graphics.FromHwnd(m_comboBoxGroup.Handle))
                {
                    foreach (ComboBoxItem cbi in m_comboBoxGroup.Items)
                    {
                        var size = g.MeasureString(cbi.Text, m_comboBoxGroup.Font).Width;
                        if (size > maxWidth)
                        {
                            maxWidth = size;
                        }
                    }
                }
                if (maxWidth > 0)
                {
                    m_comboBoxGroup.DropDownWidth = (int)maxWidth;
                }
            }

            /// <summary>
            /// An unknown text gives a root-configuration target whose path is the current combo
            /// text and which has no pool.
            /// </summary>
            public ConfigInfo GetConfigInfo(string path)
            {
                ConfigInfo configInfo = null;
                if (!m_configInfos.TryGetValue(path, out configInfo))
                {
                    configInfo = new ConfigInfo(SystemConfigCollection.RootSystemConfig, m_comboBoxGroup.Text, -1);
                }

                return configInfo;
            }

            /// <summary>
            /// Splits on '&gt;', trims each part, removes the listed characters with KillChars and
            /// drops parts left empty. Example: "Site &gt; Floor 1" becomes "Site|Floor 1".
            /// </summary>
            public static string GetDbFormat(string pathGuiFormat)
            {
                string dbFormat = "";
                char[] separators = { '>' };
                string[] path = pathGuiFormat.Split(separators);
                foreach (var pathPart in path)
                {
                    string dbPathPart = pathPart.Trim();
                    dbPathPart = dbPathPart.KillChars("<>|&^§'\"");
                    if (dbPathPart.Length == 0)
                        continue;

                    if (dbFormat.Length == 0)
                    {
                        dbFormat = dbPathPart;
                    }
                    else
                    {
                        dbFormat += "|" + dbPathPart;
                    }
                }

                return dbFormat;
            }

            /// <summary>
            /// An empty leading part disappears because the result is still empty when the next
            /// part arrives. Example: "|A|B" becomes "A&gt;B" and "|A" becomes "A".
            /// </summary>
            string GetGuiFormat(string pathDbFormat)
            {
                string guiFormat = "";
                char[] separators = { '|' };
                string[] path = pathDbFormat.Split(separators);
                foreach (var pathPart in path)
                {
                    if (guiFormat.Length == 0)
                    {
                        guiFormat = pathPart;
                    }
                    else
                    {
                        guiFormat += ">" + pathPart;
                    }
                }

                return guiFormat;
            }

            /// <summary>
            /// Empty text makes the combo editable, and any other text makes it list-only. The
            /// style is only changed when it differs, with the combo disabled around the switch.
            /// </summary>
            public static void SetListStyle(ComboBox cb)
            {
                ComboBoxStyle style = ComboBoxStyle.DropDownList;
                if (cb.Text == string.Empty)
                {
                    style = ComboBoxStyle.DropDown;
                }

                if (cb.DropDownStyle != style)
                {
                    cb.Enabled = false;
                    cb.DropDownStyle = style;
                    cb.Enabled = true;
                }
            }

            /// <summary>
            /// Server targets are shown as the device type and name, then the pool name and '&gt;',
            /// then the path. Example: type "T", name "N", pool "P1" and path "A&gt;B" give "T (N):
            /// P1&gt;A&gt;B". Other configurations get a fixed prefix. The first entry with a given
            /// text wins.
            /// </summary>
            public void AddPath(ISystemConfig config, string path, SCPool scPool)
            {
                if (config == null)
                {
                    return;
                }

                // Stays −1 when no pool is given.
                int poolID = -1;
                if (scPool != null)
                {
                    int.TryParse(scPool.ID, out poolID);
                }

                ConfigInfo cfi = new ConfigInfo(config, path, poolID);
                if (cfi.SystemConfig.Type == SCDBType.Server)
                {
                    var sDevice = "";
                    if (cfi.SystemConfig.Device != null)
                    {
                        sDevice = cfi.SystemConfig.Device.TypeInfo.Name + " (" + cfi.SystemConfig.Device.Name + "): ";
                    }

                    var sPool = "";
                    if (scPool != null)
                    {
                        sPool = scPool.Name + ">";
                    }
                    path = sDevice + sPool + path;
                }
                else
                {
                    path = "Configuration Manager: " + path;
                }

                if (!m_configInfos.ContainsKey(path))
                {
                    m_comboBoxGroup.Items.Add(new ComboBoxItem(path));
                    m_configInfos.Add(path, cfi);
                }
            }

            /// <summary>
            /// Builds the path with '&gt;' while it recurses and adds only leaf groups. Example:
            /// "Site" with children "F1" and "F2" adds "Site&gt;F1" and "Site&gt;F2", while "Site"
            /// itself is not selectable. Each item carries its ConfigInfo as Tag.
            /// </summary>
            public void AddDeviceGroups(ISystemConfig systemConfig, SCDeviceGroup group, string path)
            {
                if (path.Length > 0)
                {
                    path += ">";
                }
                path += group.Name;
                if (group.ChildGroups.Count == 0)
                {
                    ConfigInfo cfi = new ConfigInfo(systemConfig, group.ID);
                    if (!m_configInfos.ContainsKey(path))
                    {
                        cfi.Path = path;
                        m_comboBoxGroup.Items.Add(new ComboBoxItem("Configuration Manager: " + path, cfi));
                        m_configInfos.Add(path, cfi);
                    }
                }
                else
                {
                    foreach (var subGroup in group.ChildGroups)
                    {
                        AddDeviceGroups(systemConfig, subGroup, path);
                    }
                }
            }
        }

        #endregion

    }
}
