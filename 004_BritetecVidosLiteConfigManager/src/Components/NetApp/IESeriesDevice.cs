/*
 * Session with a storage array: connect with an address and password, read ports, system data and
 * volume numbers, or change names, passwords, gateway and interface addresses, then disconnect.
 * Almost every call returns a bool for success and passes data back through out parameters, and
 * getLastError returns text about the last failure. alternateController directs a call at the
 * second controller of a dual-controller array.
 */
using System;
using System.Collections.Generic;


namespace Britetec.VidosLite.ConfigManager.Components.NetApp
{
    public interface IESeriesDevice:IDisposable
    {
         bool connect(string ip, string passwd);
         void disconnect();

         string getLastError();

         string getIp();

         bool getSubmodelId(out int submodelId);

         List<IPortResult>  getPortInformation();
         /// <summary>
         /// This overload returns one controller's ports through an out value, unlike the list form
         /// above it.
         /// </summary>
         bool getPortInformation(out IPortResult result, bool alternateController);

         string getConnectedSlot();


         bool getSystemInformation(out IESeriesIscsiStorageSystem storage);
         bool getVolumesOfController(bool alternateController, out List<Int32> luns);

         string getPassword();

        bool IsDualControllerStorageArrayC { get; }

        //setters
        bool setControllerGateway(String gateway, bool alternateController);
         bool setStorageArrayName(String name);
         bool setStorageArrayPassword(String curAdminPW, String newAdminPW);
         bool setChapPassword(String adminPW, String chapPW);

        bool setIscsiInterfaceProperties(Int32 channel, String ip, String subnetmask, String gateway, String maxSpeed, bool alternateController);
        bool setMgmtInterfaceProperties(Int32 channel, String ip, String subnetmask, String gateway, bool alternateController);
        bool setMgmtInterfaceProperties(Int32 channel, String ip, String subnetmask, bool alternateController);

        bool setToFactoryDefault();

        bool isDualControllerStorageArray(out bool result);
        bool isChapEnabled(out bool enabled);
        bool supportsMultipathing(out bool result);


        /// <summary>
        /// Both take callbacks and an alternate address in addition to their bool result;
        /// cancelSetup pairs with doSetup.
        /// </summary>
        bool doSoftReset(SoftResetCallback src, String alternateIP);
        bool doSetup(SetupSettings settings, SetupCallbacks cbs, String alternateIP);
        void cancelSetup();

        void updateCache();
    }
}
