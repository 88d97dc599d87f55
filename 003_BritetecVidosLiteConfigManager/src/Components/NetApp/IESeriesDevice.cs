/*
 * Declares a disposable connection to a storage array. A caller connects with an address and
 * password, then reads port, volume and system data or changes network, name, password and CHAP
 * settings, and finally disconnects. Most calls return a bool for success and hand their data back
 * through out parameters, with getLastError giving the text of a failure. Many members take an
 * alternateController flag to choose which controller of a dual-controller array is addressed.
 */
using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    /// <summary>
    /// This interface defines all functions that are supposed to be satisfied by 
    /// a netapp interface for Ibex-iSCSI storages.
    /// </summary>
    public interface IESeriesDevice : System.IDisposable
    {
        /// <summary>
        /// Property form of the dual-controller check; isDualControllerStorageArray gives the same
        /// answer through an out parameter, next to a success flag.
        /// </summary>
        bool IsDualControllerStorageArrayC { get; }
        // Actions
        bool connect(string ip, string passwd);
        void disconnect();
        string getLastError();
        string getIp();
        bool getSubmodelId(out int submodelId);
        List<IPortResult> getPortInformation();
        bool getPortInformation(out IPortResult result, bool alternateController);
        string getConnectedSlot();
        bool getSystemInformation(out IESeriesIscsiStorageSystem storage);
        bool getVolumesOfController(bool alternateController, out List<int> luns);
        string getPassword();
        bool setControllerGateway(string gateway, bool alternateController);
        bool setStorageArrayName(string name);
        bool setStorageArrayPassword(string curAdminPW, string newAdminPW);
        bool setChapPassword(string adminPW, string chapPW);
        bool setIscsiInterfaceProperties(int channel, string ip, string subnetmask, string gateway, string maxSpeed, bool alternateController);
        bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, bool alternateController);
        bool setMgmtInterfaceProperties(int channel, string ip, string subnetmask, string gateway, bool alternateController);
        bool setToFactoryDefault();
        bool isDualControllerStorageArray(out bool result);
        bool isChapEnabled(out bool enabled);
        bool supportsMultipathing(out bool result);
        bool doSoftReset(SoftResetCallback src, string alternateIP);
        bool doSetup(SetupSettings settings, SetupCallbacks cbs, string alternateIP);
        void cancelSetup();
        void updateCache();
    }
}
