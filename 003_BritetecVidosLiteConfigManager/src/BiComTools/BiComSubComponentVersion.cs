/*
 * Reads firmware versions of a device's subcomponents one at a time through a queue. ProcessLoad
 * writes the front subcomponent's number to a selector value. The write callback then reads the
 * version value, and the read callback stores the result, drops the front entry and either starts
 * the next subcomponent or raises done. A reported timeout drops the front entry without storing a
 * version. ProcessLoad and both callbacks take the queue itself as the lock.
 */
using Mivotra.Config.ConfigManager.Shared.Enumerators.BiCom;
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComSubComponentVersion
    {
        private RcppDevice m_device;

        private static string tr(string text)
        {
            return Translator.Translate("BiComSubComponentVersion", text);
        }

        /// <summary>
        /// Filled as results arrive and emptied at the start of each non-empty load, so it should
        /// be read after done fires.
        /// </summary>
        public Dictionary<BiComSubComponentEn, string> Version { get; } = new Dictionary<BiComSubComponentEn, string>();

        public event DoneEvent done;

        /// <summary>
        /// Pending subcomponents. The front entry is the one being read, and it is removed only
        /// when its version arrives or a timeout is reported.
        /// </summary>
        private List<BiComSubComponentEn> m_subComponentsToLoad = new List<BiComSubComponentEn>();


        public BiComSubComponentVersion(RcppDevice device)
        {
            m_device = device;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Loads the default set of four subcomponents in this order, restarting the queue and
        /// emptying Version.
        /// </summary>
        public void Load()
        {
            m_subComponentsToLoad.Clear();
            m_subComponentsToLoad.Add(BiComSubComponentEn.SystemController);
            m_subComponentsToLoad.Add(BiComSubComponentEn.FPGA);
            m_subComponentsToLoad.Add(BiComSubComponentEn.CMCApp);
            m_subComponentsToLoad.Add(BiComSubComponentEn.CMCBoot);
            Version.Clear();
            ProcessLoad();
        }

        public void Load(BiComSubComponentEn[] subComponent)
        {
            m_subComponentsToLoad.Clear();
            // A null or empty list raises done at once and leaves Version as the last load left
            // it.
            if (subComponent == null || subComponent.Length == 0)
            {
                SendDoneEvent();
                return;
            }

            for (int i = 0; i < subComponent.Length; i++)
            {
                m_subComponentsToLoad.Add(subComponent[i]);
            }

            Version.Clear();
            ProcessLoad();
        }

        private void ProcessLoad()
        {
            lock (m_subComponentsToLoad)
            {
                if (m_subComponentsToLoad.Count > 0)
                {
                    // Step one writes the subcomponent's numeric enum value; nothing else happens
                    // until the write callback fires.
                    m_device.WriteBiComValue("bicom:0002018703us", (int)m_subComponentsToLoad[0], new ValueOptions(m_device_biComValueWritten, null));
                }
            }
        }

        private void SendDoneEvent()
        {
            if (done != null)
            {
                done(this);
            }
        }

        public static string GetGuiText(BiComSubComponentEn subComponent)
        {
            switch (subComponent)
            {
                case BiComSubComponentEn.CurrentActiveSubcomp:
                    return "Active Subcomponent";
                case BiComSubComponentEn.SystemController:
                    return "System Controller";
                case BiComSubComponentEn.SystemCBootloader:
                    return "System C. Bootloader";
                case BiComSubComponentEn.Camera:
                    return "Camera";
                case BiComSubComponentEn.FPGA:
                    return "FPGA";
                case BiComSubComponentEn.ExtCommunication:
                    return "Ext. Communication";
                case BiComSubComponentEn.LanguageLoader:
                    return "Language Loader";
                case BiComSubComponentEn.VCA:
                    return "VCA";
                case BiComSubComponentEn.VCABootloader:
                    return "VCA Bootloader";
                case BiComSubComponentEn.CMCApp:
                    return "CMC App";
                case BiComSubComponentEn.CMCBoot:
                    return "CMC Boot";
                default:
                    return "";
            }
        }

        private string GetVersion(byte[] versionArr)
        {
            if (versionArr == null || versionArr.Length != 4)
            {
                return "";
            }

            string text = "";
            for (int i = 0; i < 4; i++)
            {
                if (text.Length > 0)
                {
                    text += ".";
                }

                text += Convert.ToString(versionArr[i], 10);
            }

            return text;
        }

        /// <summary>
        /// Step two reads the version once the selector write completes. If the queue emptied in
        /// the meantime, nothing is read and done is not raised here.
        /// </summary>
        private void m_device_biComValueWritten(string id, object value, ValueOptions vo)
        {
            if (id == "bicom:0002018703us")
            {
                lock (m_subComponentsToLoad)
                {
                    if (m_subComponentsToLoad.Count > 0)
                    {
                        m_device.ReadBiComValue("bicom:0002011001a", new ValueOptions(m_device_biComValueChanged, null));
                    }
                }
            }
        }

        private void m_device_biComValueChanged(string id, object value, ValueOptions vo)
        {
            // A timeout on either value skips that subcomponent, so it gets no entry in Version,
            // and the load moves on or finishes.
            if (vo.Status == ValueOptions.DataStatus.bcTimeout)
            {
                if (id == "bicom:0002018703us" || id == "bicom:0002011001a")
                {
                    lock (m_subComponentsToLoad)
                    {
                        if (m_subComponentsToLoad.Count > 0)
                        {
                            m_subComponentsToLoad.Remove(m_subComponentsToLoad[0]);
                        }

                        if (m_subComponentsToLoad.Count > 0)
                        {
                            ProcessLoad();
                        }
                        else
                        {
                            SendDoneEvent();
                        }
                    }
                }

                return;
            }

            if (id == "bicom:0002011001a")
            {
                lock (m_subComponentsToLoad)
                {
                    if (m_subComponentsToLoad.Count > 0)
                    {
                        // A subcomponent listed twice in the requested array is read twice, and
                        // the later result overwrites the earlier one.
                        if (!Version.ContainsKey(m_subComponentsToLoad[0]))
                        {
                            Version.Add(m_subComponentsToLoad[0], GetVersion((byte[])value));
                        }
                        else
                        {
                            Version[m_subComponentsToLoad[0]] = GetVersion((byte[])value);
                        }

                        m_subComponentsToLoad.Remove(m_subComponentsToLoad[0]);
                    }

                    if (m_subComponentsToLoad.Count > 0)
                    {
                        ProcessLoad();
                    }
                    else
                    {
                        SendDoneEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Raised with this instance once the queue is empty, or at once for an empty request.
        /// </summary>
        public delegate void DoneEvent(BiComSubComponentVersion sender);
    }
}
