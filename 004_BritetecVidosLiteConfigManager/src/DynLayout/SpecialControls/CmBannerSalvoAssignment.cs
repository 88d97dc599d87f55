/*
 * Shows one row per line and position entry of the banner-sequence assignment list, and lets the
 * user pick a salvo ID for each, or 0 for none. LoadValues reads both salvos and assignments.
 * InitGUI builds the rows, fills each row's choices from the salvo IDs and records in m_listMap
 * which line and position each row index stands for. OnValueChanged uses that map to find the
 * assignment item and store the chosen ID, and SaveValues writes the whole assignment list back as
 * one byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.DBControls;
using MivoTra.VideoSystems.RcppNet.Abstractions;

using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class CmBannerSalvoAssignment : CmBannerBase
    {
        #region
        /// <summary>
        /// The class information instance. Holds information about the
        /// extrinsic properties of a class to verify distributed servers.
        /// </summary>
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Maps the stored position number to its translated label. InitGUI indexes it directly, so
        /// a position other than 0, 1 or 2 has no entry and the lookup throws KeyNotFoundException.
        /// </summary>
        private Dictionary<ushort, string> Position = new Dictionary<ushort, string>
        {
            { 0, tr("Top") },
            { 1, tr("Center")},
            { 2, tr("Bottom")}
        };
        #endregion

        private Dictionary<int, string> m_listMap = new Dictionary<int, string>();

        #region Overrides
        /// <summary>
        /// Overridden OnValueChanged handling.
        /// </summary>
        /// <param name="iDynControl">Instance of dynamic control.</param>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            // Events raised while InitGUI fills the controls are ignored.
            if (!m_guiInitialized)
            {
                return;
            }
            // Call base method.
            base.OnValueChanged(iDynControl);
            CmTarget target = ControlManagerTools.Parse(iDynControl);
            switch (target.Name)
            {
                case "BannerSalvoID":
                    {
                        // The page is marked changed before the lookup, so it counts as changed
                        // even when no item is found.
                        SetValueChanged();
                        string val;
                        if (!m_listMap.TryGetValue(target.Index, out val))
                        {
                            return;
                        }
                        // Should always be two values
                        string[] split = val.Split(new char[] { ',' });
                        if (split.Length != 2)
                        {
                            return;
                        }
                        // Finds the assignment item by the line and position parsed back from the
                        // row's map entry.
                        ConnectBannerSalvoItem item = m_valueCollection.ConnectBannerSalvo.GetSalvo(GuardedConvert.ToUInt16(split[0], 10), GuardedConvert.ToUInt16(split[1], 10));
                        if (item != null)
                        {
                            // Stores the selected value as a decimal ID, where 0 is the None
                            // choice.
                            item.BannerSalvoIdentifier = GuardedConvert.ToUInt16(iDynControl.ValueString, 10);
                        }
                    } return;
            } // switch (target.Name)
        }
        #endregion


        /// <summary>
        /// Getter method to return the class information.
        /// </summary>
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }


        #region Constructor and Tools

        /// <summary>
        /// This method is called through the reflection assembly search and registration.
        /// It will instantiate a class and initialize its class member.
        /// </summary>
        /// <param name="a">An Attributes instance.</param>
        /// <returns>CmBannerSalvoAssignment instance.</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmBannerSalvoAssignment();
        }

        /// <summary>
        /// This method is called through the reflection assembly search and registration.
        /// It will instantiate a class and initialize its class member.
        /// </summary>
        /// <returns>CmBannerSalvoAssignment instance.</returns>
        public static IDynControl CreateDynControlParams()
        {
            // Due to the nature of this control, this method is equal to CreateDynControl.
            return new CmBannerSalvoAssignment();
        }

        /// <summary>
        /// Method to create a "trivial instance" , a "sample component". This instance doesn't
        /// load any real configuration but just the layout. This method exists once in any
        /// static class instance.
        /// </summary>
        /// <returns>The common class info instance of this static class instance.</returns>
        public static ClassInfo GetClassInfo()
        {
            // Created once on first use and shared by every instance through the static field.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmbannersalvoassignment");
                m_classInfo.SetProperties(DCProperties.CoverGroupOnError);
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }
        #endregion


        #region RCPP Interface read and write

        public override void LoadValues()
        {
            List<KeyValuePair<OpCode, ushort>> listItemsToRead = new List<KeyValuePair<OpCode, ushort>>();
            // Salvos are read as well because each row's choice list is built from the salvo IDs.
            listItemsToRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.ConfBannerSalvo, 0));
            listItemsToRead.Add(new KeyValuePair<OpCode, ushort>(OpCode.ConnectBannerSalvo, 0));
            LoadValues(listItemsToRead);
        }

        public override void SaveValues()
        {
            m_reloadResourceView = true;
            List<RWValueContainer> listItemsToWrite = new List<RWValueContainer>();
            // The whole assignment list is serialised into one container at index 0 on every save.
            listItemsToWrite.Add(new RWValueContainer(OpCode.ConnectBannerSalvoEntry, 0, m_valueCollection.ConnectBannerSalvo.GetByteArray(), RcppDataType.None));
            SaveValues(listItemsToWrite);
        }
        #endregion

        #region GUI

        protected override void OnValuesLoaded()
        {
            base.OnValuesLoaded();

            InitGUI();
        }

        protected override void InitGUI()
        {
            // Cleared so the map's row indices restart at 0 together with the new rows.
            m_listMap.Clear();
            int index = 0;
            ValueMapCreator multiSelectValmaps = new ValueMapCreator();
            foreach (var element in m_valueCollection.ConnectBannerSalvo.Items)
            {
                // Rows are indexed by position in the assignment list (0 to n-1), not by line or
                // salvo ID.
                multiSelectValmaps.Add(index.ToString());
                index++;
            }

            SuspendLayout();

            // now generate new valmaps
            SetValmapControls(multiSelectValmaps.Create(1));

            StringBuilder sbValMap = new StringBuilder();
            // Builds the shared choice list. With salvos 1 and 3 it reads "0=None|1=1|3=3", each
            // ID shown as itself.
            sbValMap.Append("0=" + tr("None"));
            foreach (ConfBannerSalvo salvo in m_valueCollection.Salvos.Items)
            {
                sbValMap.Append("|");
                sbValMap.Append(string.Format("{0}={0}", salvo.BannerIdentiefer));
            }

            index = 0;
            foreach (ConnectBannerSalvoItem item in m_valueCollection.ConnectBannerSalvo.Items)
            {
                GetSlave(ControlManagerTools.ComposeTarget(index, "Line")).ValueString = item.Line.ToString();
                GetSlave(ControlManagerTools.ComposeTarget(index, "Position")).ValueString = Position[item.Position];
                var ctrlSaloID = GetSlave(ControlManagerTools.ComposeTarget(index, "BannerSalvoID"));
                // Every row gets the same choice list before its current salvo ID is applied.
                ctrlSaloID.SetAttribute("valuemap", sbValMap.ToString());                
                ctrlSaloID.ValueString = item.BannerSalvoIdentifier.ToString();
                // Records this row's line and position so OnValueChanged can find the item again.
                m_listMap.Add(index, string.Format("{0},{1}", item.Line, item.Position));
                index++;
            }

            ResumeLayout();

            m_guiInitialized = true;
        }
        #endregion
    }
}
