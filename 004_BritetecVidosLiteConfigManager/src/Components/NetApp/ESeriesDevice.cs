/*
 * Stand-in: the session with an
 * E-Series storage array. The array's management API is outside code that this build does not
 * have, so this session reaches no array: connect and every call fail with getLastError saying so,
 * which the driver (DynLayout/ESeries/Driver) reports like an unreachable array.
 */
using System;
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// Every query here reports failure through a false result or an empty value, and every setter
    /// returns false, so callers always see an array that does not answer; connect is the only
    /// member that changes state.
    /// </summary>
    public class ESeriesDevice : IESeriesDevice
    {
        /// <summary>
        /// getLastError returns this one message whichever call failed before it.
        /// </summary>
        private const string NotAvailable = "The storage array management interface is not available in this build.";

        /// <summary>
        /// Empty until connect runs; connect stores the given address here, or empty for null, even
        /// though the connection fails.
        /// </summary>
        private string m_ip = string.Empty;

        /// <summary>
        /// Nothing in this class assigns it, so it stays Unknown.
        /// </summary>
        public NetAppAPIType APIType { get; private set; } = NetAppAPIType.Unknown;

        public bool IsDualControllerStorageArrayC
        {
            get { return false; }
        }

        /// <summary>
        /// The address is kept so that getIp can report which array was tried; passwd is not used,
        /// and the result is always false.
        /// </summary>
        public bool connect(string ip, string passwd)
        {
            m_ip = ip ?? string.Empty;
            return false;
        }

        public void disconnect()
        {
        }

        public string getLastError()
        {
            return NotAvailable;
        }

        public string getIp()
        {
            return m_ip;
        }

        /// <summary>
        /// Out values are set to zero, null or empty before false is returned, so a caller that
        /// ignores the result still gets defined values.
        /// </summary>
        public bool getSubmodelId(out int submodelId)
        {
            submodelId = 0;
            return false;
        }

        /// <summary>
        /// Returns an empty list rather than null, so callers can loop over it without a null
        /// check.
        /// </summary>
        public List<IPortResult> getPortInformation()
        {
            return new List<IPortResult>();
        }

        public bool getPortInformation(out IPortResult result, bool alternateController)
        {
            result = null;
            return false;
        }

        public string getConnectedSlot()
        {
            return string.Empty;
        }

        public bool getSystemInformation(out IESeriesIscsiStorageSystem storage)
        {
            storage = null;
            return false;
        }

        /// <summary>
        /// luns is a new empty list, not null.
        /// </summary>
        public bool getVolumesOfController(bool alternateController, out List<int> luns)
        {
            luns = new List<int>();
            return false;
        }

        public string getPassword()
        {
            return string.Empty;
        }

        public bool setControllerGateway(string gateway, bool alternateController) => false;

        public bool setStorageArrayName(string name) => false;

        public bool setStorageArrayPassword(string curAdminPW, string newAdminPW) => false;

        public bool setChapPassword(string adminPW, string chapPW) => false;

        public bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController) => false;

        public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController) => false;

        public bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController) => false;

        public bool setToFactoryDefault() => false;

        /// <summary>
        /// Both result and the return value are false; only the return value tells a caller that
        /// the question went unanswered.
        /// </summary>
        public bool isDualControllerStorageArray(out bool result)
        {
            result = false;
            return false;
        }

        public bool isChapEnabled(out bool enabled)
        {
            enabled = false;
            return false;
        }

        public bool supportsMultipathing(out bool result)
        {
            result = false;
            return false;
        }

        /// <summary>
        /// The callbacks are never invoked.
        /// </summary>
        public bool doSoftReset(SoftResetCallback src, string alternateIP) => false;

        public bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP) => false;

        /// <summary>
        /// doSetup never starts any work, so there is nothing to cancel.
        /// </summary>
        public void cancelSetup()
        {
        }

        public void updateCache()
        {
        }

        public void Dispose()
        {
        }
    }
}
