/*
 * Describes the wlan layout tag as a group control whose work is almost all done by a WLANControl
 * built in the constructor with a back reference to this descriptor. The factory entry in
 * ClassInfo creates instances, and SetAttribute passes the "ssidctrl" attribute on to that
 * control. Value loading, saving, incoming values, read/write errors and resets are forwarded to
 * the control through DControl. Child controls belonging to the group are kept in a duplicate-free
 * list. FinishControlCreation is the step that makes the control build its GUI elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Xml.Linq;

using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using DevComponents.DotNetBar;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using System.Security;
using System.Xml.Serialization;
using Formatting = Newtonsoft.Json.Formatting;
using OpenTelemetry;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using static Britetec.VidosLite.ConfigManager.DynLayout.WLAN;
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    #region -----WLAN-----
    /// <summary>
    /// Descriptor for 
    /// <wlan>
    /// DynLayout tag.
    /// </wlan>
    /// </summary>
    public class WLAN : DynControl<WLANControl>, IDynControlGroup
    {
        #region publics

        #region properties

        /// <inheritdoc/>-
        public override ClassInfo ClassInfo
        {
            // A new ClassInfo is built on every read, pairing the tag name "wlan" with the factory
            // method below.
            get { return new ClassInfo("wlan", CreateDynControl); }
        }
        #endregion // properties


        #region methods
        /// <summary>
        /// Creator method for the factory.
        /// </summary>
        /// <param name="a">the image attributes</param>
        /// <returns>the instance of this class.</returns>
        static public IDynControl CreateDynControl(Attributes a)
        {
            // The attributes are not used here; the constructor alone wires up the WLANControl.
            return new WLAN();
        }

        /// <inheritdoc/>-
        public override void SetAttribute(string key, string val)
        {
            // The base class handles the common attributes first, so "ssidctrl" gets both the
            // standard handling and the extra forwarding below.
            base.SetAttribute(key, val);
            if (key == "ssidctrl")
            {
                // The attribute value is passed as is to the control as the name of an external
                // SSID control.
                this.DControl.ExternalControlSSID = val;
            }
        }

        /// <inheritdoc/>-
        public override void LoadValues()
        {
            // Reset runs before the control issues its requests, so values left from an earlier
            // load are cleared before new ones arrive.
            Reset();
            this.DControl.LoadValues();     // request values
        }

        /// <inheritdoc/>-
        public override void SaveValues()
        {
            DControl.SaveValues();
        }

        /// <inheritdoc/>-
        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            // Values that arrive from the device are handed to the control by id together with
            // their options.
            this.DControl.SetValue(id, val, vo);
        }

        /// <inheritdoc/>-
        public override void RWError(string id, ValueOptions vo)
        {
            // A failed read or write is passed to the control with the same id and options, so the
            // control can mark the matching element.
            this.DControl.RWError(id, vo);
        }

        /// <inheritdoc/>-
        public override void Reset()
        {
            // Base state is reset before the control's own state.
            base.Reset();
            this.DControl.Reset();
        }

        /// <inheritdoc/>-
        public override string GuiValue
        {
            get
            {
                // The text comes from the composite control; the setter below does not change it.
                return this.DControl.GuiValue;
            }
            set
            {
                // dummy, there is no convenient representation for the g.u.i. value for a composite 
                // control.
                base.GuiValue = value;
            }
        }

        #endregion // methods
        #endregion // publics

        #region protecteds
        /// <inheritdoc/>-
        public override void FinishControlCreation()
        {
            // The control's GUI elements are built only here and not in the constructor.
            this.DControl.CreateControls();
        }

        //---implementation-IDynControlGroup-----
        /// <inheritdoc/>-
        public IEnumerable<IDynControl> ChildControls
        {
            get { return m_childControls; }
        }

        /// <inheritdoc/>-
        public void AddControl(IDynControl control)
        {
            // The Contains check makes adding the same control twice a no-op; the search is linear
            // over the list. The child's window is shown in the group around this control.
            if (!m_childControls.Contains(control))
            {
                m_childControls.Add(control);
            }
            ParentControl?.AddControl(control);
        }
        #region fields

        /// <inheritdoc/>-
        public void RemoveControl(IDynControl control)
        {
            // Removing a control that is not in the list does nothing.
            if (m_childControls.Contains(control))
            {
                m_childControls.Remove(control);
            }
        }

        /// <summary>
        /// The children of this WLAN related to sub configurations or protocols
        /// </summary>
        protected List<IDynControl> m_childControls = new List<IDynControl>();
        #endregion // fields
        #endregion // protecteds

        #region internals
        #region constructor

        /// <summary>
        /// Creates a new instance of this class
        /// </summary>
        public WLAN()
        {
            // The control gets this descriptor as its owner, and DControl is used for all later
            // forwarding.
            m_control = new WLANControl(this);
        }
        #endregion // constructor
        #endregion // internals
    }
    #endregion -----WLAN-----
}
