/*
 * Base for layout-driven buttons in a Forms and a web variant; the wrapped control is created from
 * T and reached through DControl. Layout attributes set the caption, the enabled state, a help
 * reference and a fixed value to send. A click runs OnClick, which first opens the help reference
 * in a compiled help file chosen by language. It then either sends the fixed value to the targets
 * and runs the OnSave script, or, when there is no such value, only reports a value change.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynButtonBase<T> : DynControl<object>, IDynButton
        where T : class, Controls.Forms.Interfaces.IControl, new()
    {
        /// <summary>
        /// One instance per T, built lazily and shared by every button with that type argument; it
        /// registers both the Forms factory and the web factory.
        /// </summary>
        protected static ClassInfo m_classInfo;
        /// <summary>
        /// Set by the "valuetosend" attribute; while it is null, a click only raises a value
        /// change.
        /// </summary>
        protected string m_valueToSend;
        private string m_help;

        public T DControl
        {
            get { return m_control as T; }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        public override string ValueString
        {
            get
            {
                return DControl.Text;
            }
            set
            {
                DControl.Text = value;
                // Setting the caption marks the button as loaded, as LoadValues does, since there
                // is no device value to read.
                SetState(ControlState.Loaded);
            }
        }


        public override Padding DefaultMargin
        {
            get
            {
                return Padding.Empty;
            }
        }
        
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("button");
				m_classInfo.createControl = DynButton.CreateDynControl;
                m_classInfo.createWebControl = WebDynButton.CreateDynControl;
			}
            return m_classInfo;
        }

        protected DynButtonBase()
        {
            m_control = new T();
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            switch (key)
            {
                case "enabled":
                    // Only "true", in any letter case, enables the button; "1", "yes" or an empty
                    // value leave it always disabled.
                    AlwaysDisabled = !(bool.TryParse(val, out bool b) && b);
                    break;

                case "name":
                    // The caption is translated in the layout's translation context and reused as
                    // the control's label.
                    DControl.Text = DynLayoutTools.tr(Info.TranslationContext,val);
                    Info.Label = DControl.Text;
                    break;

                case "valuetosend":
                    m_valueToSend = val;
                    break;

                case "help":
                    m_help = val;
                    break;
            }
        }

        public override void LoadValues()
        {
            SetState(ControlState.Loaded);
        }

        protected void This_KeyDown(object sender, KeyEventArgs e)
        {
            CheckControlKey(e.KeyCode, this);
        }

        protected virtual void OnClick()
        {
            if (m_help != null)
            {
                string lang = Ut.GetLanguage();
                string dir = Config.GetBinDirectory();

                bool pluginHelp = false;

                string value = m_help;
                // A "VCA::" prefix switches to the plugin help base from the resource view and is
                // removed before the topic is read.
                if (value.StartsWith("VCA::"))
                {
                    pluginHelp = true;
                    value = value.Substring("VCA::".Length);
                }

                string hpBase = pluginHelp ? Ut.GetPluginHelpBase(Info.IDynParentControl.IResourceView) : "Manager_";

                HelpNavigator nav = HelpNavigator.TopicId;
                object par = 0;

                // A "navigator=parameter" value, e.g. "KeywordIndex=Recording", opens that
                // navigator with the parameter. An unknown navigator name falls back to Topic with
                // parameter 0, and a value with more than one "=" is used as a keyword.
                if (value.Contains("="))
                {
                    string[] parts = value.Split('=');
                    if (parts.Length == 2)
                    {
                        if (!Enum.TryParse(parts[0], out nav))
                        {
                            nav = HelpNavigator.Topic;
                        }
                        else
                        {
                            par = parts[1];
                        }
                        value = null;
                    }
                }

                // Tries the current language first, then English; with base "Manager_" and
                // language "de" it checks Manager_de.chm, then Manager_en.chm.
                string file = hpBase + lang + ".chm";

                if (!File.Exists(dir + "\\" + file))
                {
                    file = hpBase + "en.chm";
                }

                // Without a help file no help is shown, but a value to send on the same button is
                // still sent.
                if (File.Exists(dir + "\\" + file))
                {
                    try
                    {
                        if (value != null)
                        {
                            Help.ShowHelp(Control, dir + "\\" + file, value);
                        }
                        else
                        {
                            Help.ShowHelp(Control, dir + "\\" + file, nav, par);
                        }
                    }
                    catch
                    {

                    }
                }
            }

            if (m_valueToSend != null)
            {
                object sendValue = m_valueToSend;
                // check when the value has only hex digits separated by spaces: 0A 00 09 fa f4
                if (m_valueToSend.Contains(" "))
                {
                    byte[] ar = null;
                    // Spaces are stripped and the rest is parsed as hex into a byte array; if
                    // the rest is not all hex digits, the original string is sent.
                    string hex = new string(m_valueToSend.Where(ch => ch != ' ').ToArray());

                    try
                    {
                        ar = Ut.ParseAsciiHexToByteArr(hex);
                    }
                    catch { }
                    if (ar != null && Ut.IsAsciiHex(hex))
                    {
                        sendValue = ar;
                    }
                }

                // Expected replies are one per camera when targeting video inputs, otherwise one
                // per device; SavedCount restarts at 0 before the send.
                RequestCount = (TargetMode == TargetMode.VideoInputs) ? Info.IDynParentControl.IResourceView.Targets.Cameras.Count() : Info.IDynParentControl.IResourceView.Targets.Devices.Count();
                SavedCount = 0;
                SaveValue(Info.ID, sendValue);
                // The layout's OnSave script runs after SaveValue returns.
                ExecuteScript(ConfigXmlLib.Methods.OnSave);
            }
            else
            {
                // Without a value to send, the click is only reported as a value change.
                SetState(ControlState.Loaded);
                SendEventValueChanged();
            }
        }
    }
}
