/*
 * Tracks one pending load of a command for a dynamic control: StartLoad sets the stage and resets
 * RequestCount to one, and each EndLoad lowers the count and hands this object to the protocol
 * manager's CheckReceiveStatus.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using System;
using Britetec.VidosLite.ConfigManager.BiComTools.Bilinx;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComLoadData
    {
        public LoadStage Stage { get; private set; } = LoadStage.ls_none;
        public IDynControl Control;
        public string Command;
        public bool ReadWriteError;
        public IIoTarget IoTarget;
        /// <summary>
        /// A single StartLoad/EndLoad pair takes this from one to zero.
        /// </summary>
        public int RequestCount = 1;
        public bool IsCommandSupported = true;


        private BilinxProtocolManager m_pm;

        public BiComLoadData(BilinxProtocolManager pm, IIoTarget ioTarget, string command, IDynControl control, LoadStage stage)
        {
            Stage = stage;
            m_pm = pm;
            Control = control;
            Command = command;
            IoTarget = ioTarget;
        }

        public void StartLoad(LoadStage stage)
        {
            Stage = stage;
            RequestCount = 1;
        }

        public void EndLoad()
        {
            RequestCount--;
            m_pm.CheckReceiveStatus(this);
        }

        /// <summary>
        /// Returns null without queuing the delegate when there is no control, parent control or
        /// Sync object to marshal the call through.
        /// </summary>
        public IAsyncResult BeginInvoke(Delegate method, params object[] args)
        {
            if (Control != null && Control.Info.IDynParentControl != null && Control.Info.IDynParentControl.Sync != null)
            {
                return Control.Info.IDynParentControl.Sync.BeginInvoke(method, args);
            }

            return null;
        }
    }
}
