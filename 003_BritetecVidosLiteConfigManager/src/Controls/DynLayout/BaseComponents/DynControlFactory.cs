/*
 * Builds dynamic configuration controls, either from parsed configuration XML nodes or directly in
 * code, and wires each one into its parent group. On the XML path, the node's "control" type name
 * is looked up in DynControlCollection.Control and a Forms or web variant is created. Node data is
 * then copied into the control's Info, creation is finished, margins and attributes are applied,
 * and the control is placed either in a table layout or in its parent group. On the code path, the
 * control gets its IDs and inherits translation context and top-level parent from the parent group
 * instead. Resolve expands "*" placeholders in a node subtree before such nodes are built.
 */
namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
    using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
    using Britetec.VidosLite.ConfigManager.Design.GalvoBex;
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using Britetec.VidosLite.ConfigManager.Settings;

    public class DynControlFactory
    {
        /// <summary>
        /// Attribute names whose values get their "*" placeholder replaced by Resolve; other
        /// attributes keep theirs.
        /// </summary>
        public static string[] DynamicAttributes = new string[] { "id", "cid", "profile" };

        public static string tr(string text)
        {
            return Translator.Translate(nameof(DynControlFactory), text);
        }

        /// <summary>
        /// Fills in a control created from an XML node. Info and the Tag back-reference are set
        /// before FinishControlCreation runs, while margins and SetAttributes are applied after it.
        /// An element with no parent group uses its own label as translation context; children
        /// inherit the parent's context.
        /// </summary>
        private static void SetProperties(ConfigXmlNode xmlNode, IDynControl idcElement,
            LogicDynTabPage topLevelParent, IDynControlGroup parentControl)
        {
            var context = (parentControl == null) ? xmlNode.Label : parentControl.Info.TranslationContext;

            idcElement.Info.ConfigXmlNode = xmlNode;
            idcElement.Info.IDynParentControl = topLevelParent;
            idcElement.Info.TranslationContext = context;
            idcElement.ParentControl = parentControl;
            idcElement.Info.AbsoluteCID = xmlNode.AbsoluteCID;
            var csSrc = xmlNode.ConfigXmlCsSrc;
            // A node without script sources gets an empty dictionary, so Info.CsSrc is never null
            // afterwards.
            if (csSrc == null)
                csSrc = new Dictionary<Methods, ConfigXmlCsSrc>();
            idcElement.Info.CsSrc = csSrc;

            string tmp;
            // Value containers get neither the Tag back-reference nor a translated label.
            if (!(idcElement is DynValueContainer))
            {
                if (idcElement.Control != null)
                {
                    idcElement.Control.Tag = idcElement;
                    // In test-automation mode the WinForms Name is set to the node's absolute CID,
                    // so the control can be found by that path.
                    if (Settings.TestAut)
                    {
                        idcElement.Control.Name = xmlNode.AbsoluteCID;
                    }
                }
                if (!string.IsNullOrEmpty(xmlNode.Label))
                {
                    var label = LogicDynTabPage.tr(context, xmlNode.Label);
                    string val;
                    // With a "unit" attribute the translated label gets the unit appended in
                    // brackets, e.g. "Speed" with unit "km/h" becomes "Speed [km/h]".
                    if (xmlNode.Attributes.TryGetValue("unit", out val))
                    {
                        label = string.Format("{0} [{1}]", (val == null) ? string.Empty : label, val);
                    }
                    idcElement.Info.Label = label;
                }
            }
            idcElement.FinishControlCreation();

            if (idcElement.Control != null)
            {
                // Ixdalin-style controls get a half-REM left margin and reserve bottom space for
                // the warning rectangle only when they have no status area of their own; other
                // controls use their default margin.
                var ixdalin = idcElement.Control as IIxdalinControl;
                if (ixdalin != null)
                {
                    idcElement.Control.Margin = new Padding(
                        WinUtil.REM_0_5, 0, 0, ixdalin.HasStatusArea
                        ? 0 : IxdalinStyle.PaddingBottomWarningRect);
                }
                else
                    idcElement.Control.Margin = idcElement.DefaultMargin;

            }

            idcElement.SetAttributes(xmlNode.Attributes);

            tmp = null;
            // A "tlplocation" attribute places the control in a table layout through
            // DynTableLayoutHelper, and such a control is not passed to parentControl.AddControl.
            if (xmlNode.Attributes.TryGetValue("tlplocation", out tmp))
            {
                DynTableLayoutHelper.AttachControl(idcElement);
            }
            else
            {
                if (parentControl != null)
                {
                    parentControl.AddControl(idcElement);
                }
            }
        }

        /// <summary>
        /// Fills in a control built in code rather than from XML. Without a parent group the
        /// control gets its IDs only: no translation context, absolute CID or parent, and it is not
        /// added anywhere. Reset runs last, after FinishControlCreation.
        /// </summary>
        private static void SetProperties(IDynControl idcElement, IDynControlGroup parentControl,
            string id, string cid)
        {
            idcElement.Info.ID = id;
            idcElement.Info.ControlID = cid;
            if (parentControl != null)
            {
                idcElement.Info.TranslationContext = parentControl.Info.TranslationContext;
                idcElement.Info.IDynParentControl = parentControl.Info.IDynParentControl;
                idcElement.ParentControl = parentControl;

                // The absolute CID is derived from the parent's through ToAbsoluteCID, so the
                // parent's Info must already be set up.
                idcElement.Info.AbsoluteCID = parentControl.Info.ToAbsoluteCID(cid);

                if (parentControl != null)
                    parentControl.AddControl(idcElement);
            }
            if (idcElement.Control != null)
                idcElement.Control.Tag = idcElement;
            idcElement.FinishControlCreation();
            idcElement.Reset();
        }

        // resolves the wildcard character to the specified value from the ValueMapItem
        public static void Resolve(string parent, ConfigXmlNode xmlNode, ValueMapItem vmi, int index, string attr)
        {
            // An index of -1 means "take it from the value": "3" gives 3, and a non-numeric value
            // leaves index at 0 because int.TryParse writes 0 on failure.
            if (index == -1)
            {
                int.TryParse(vmi.Value, out index);
            }
            // Example: value "3" turns CID "cam*" into "cam3"; ID is overwritten with the resolved
            // CID.
            xmlNode.ID = xmlNode.CID = xmlNode.CID.Replace("*", vmi.Value);
            xmlNode.AbsoluteCID = xmlNode.AbsoluteCID.Replace("*", vmi.Value);

            foreach (var attrName in DynamicAttributes)
            {
                if (xmlNode.Attributes.ContainsKey(attrName))
                {
                    xmlNode.SetAttribute(attrName, xmlNode.Attributes[attrName].Replace("*", vmi.Value));
                }
            }

            string tmp;
            if (xmlNode.Attributes.TryGetValue("tlplocation", out tmp))
            {
                // tlplocation uses the numeric index rather than the value text, e.g. "1,*" with
                // index 3 becomes "1,3".
                xmlNode.SetAttribute("tlplocation", tmp.Replace("*", index.ToString()));
            }

            // The attribute named by attr receives the item's display string on this node and,
            // through the recursion, on every descendant, all sharing the same index.
            xmlNode.SetAttribute(attr, vmi.DisplayString);

            foreach (ConfigXmlNode elem in xmlNode.ConfigXmlChildNodes)
            {
                Resolve(parent, elem, vmi, index, attr);
            }
        }

        /// <summary>
        /// Returns null for a type name missing from DynControlCollection.Control; forms selects
        /// CreateControl over CreateWebControl.
        /// </summary>
        private static IDynControl Create(string dbType, Attributes attributes, bool forms)
        {
            ClassInfo classInfo;
            if (!DynControlCollection.Control.TryGetValue(dbType, out classInfo))
            {
                return null;
            }

            if (!forms)
            {
                return classInfo.CreateWebControl(attributes);
            }
            else
            {
                return classInfo.CreateControl(attributes);
            }
        }

        public static IDynControl Create(ConfigXmlNode element, LogicDynTabPage topLevelParent,
            IDynControlGroup parentControl, ConfigType type)
        {
            IDynControl control = null;

            string dbType;
            // Without a "control" attribute only group nodes are built, defaulting to a group box;
            // any other node yields null.
            if (!element.Attributes.TryGetValue("control", out dbType))
            {
                if (element is ConfigXmlGroup)
                    dbType = DynGroupBox.GetClassInfo().Name; // default for group is groupbox
                else
                    return null;
            }

            control = Create(dbType, (Attributes)element.Attributes,
                type == ConfigType.Forms);

            if (control != null) SetProperties(element, control, topLevelParent, parentControl);


            return control;
        }

        public static IDynControl Create(ConfigXmlNode element, LogicDynTabPage topLevelParent,
            IDynControlGroup parentControl = null)
        {
            // Reads the top-level page's ConfigType, so topLevelParent must not be null here.
            return Create(element, topLevelParent, parentControl, topLevelParent.ConfigType);
        }

        public static T CreateDynControl<T>(string cid,
            IDynControlGroup dynParentControl) where T : class, IDynControl, new()
        {
            return CreateDynControl<T>(cid, cid, dynParentControl);
        }

        public static T CreateDynControl<T>(string id, string cid,
            IDynControlGroup dynParentControl) where T : class, IDynControl, new()
        {
            var res = new T();
            if (res != null) SetProperties(res, dynParentControl, id, cid);
            return res;
        }

        public static IDynControl CreateDynControl(string dbType, string cid,
            IDynControlGroup dynParentControl)
        {
            IDynControl res = null;
            bool forms = true;
            if (string.IsNullOrEmpty(dbType))
                return res;

            // Controls built in code are Forms controls unless the parent's top-level page says
            // otherwise; with no parent or no top-level page the default holds.
            if (dynParentControl != null && dynParentControl.Info.IDynParentControl != null)
                forms = dynParentControl.Info.IDynParentControl.ConfigType == ConfigType.Forms;

            // Starts from an empty attribute set and uses cid as both ID and control ID.
            res = Create(dbType, new AttributesClass(), forms);

            if (res != null) SetProperties(res, dynParentControl, cid, cid);

            return res;
        }
    }
}
