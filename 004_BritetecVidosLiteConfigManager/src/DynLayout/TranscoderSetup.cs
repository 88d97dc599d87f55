/*
 * Hosts a TranscoderSetupControl inside the dynamic layout framework and registers one shared
 * ClassInfo under "TranscoderSetup" whose factory builds new instances. Every lifecycle override
 * forwards straight to the hosted control, which holds all value state.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class TranscoderSetup: DynControl<TranscoderSetupControl>
    {
        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }
        /// <summary>
        /// Built on the first GetClassInfo call and then shared by all instances.
        /// </summary>
        private static ClassInfo m_classInfo = null;
        // static methods
        public static IDynControl CreateDynControl(Attributes a)
        {
            // Create a new DynControl
            return new TranscoderSetup();
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("TranscoderSetup");
                m_classInfo.createControl = CreateDynControl; 
            }
            return m_classInfo;
        }
        
        /// <summary>
        /// The control is reset before loading, so loading always starts from its cleared state.
        /// </summary>
        public override void LoadValues()
        {
            DControl.Reset();
            DControl.LoadValues();
        }
        
        public override void SaveValues()
        {
            DControl.SaveValues();
        }
        public override void Reset()
        {
            DControl.Reset();
        }
        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }
        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        /// <summary>
        /// Values arrive through AddValue but go to the control's SetValue; ValueOptions passes
        /// through unchanged and is null when omitted.
        /// </summary>
        public override void AddValue(string id, object val, ValueOptions vo=null)
        {
            DControl.SetValue(id, val, vo);
        }
        /// <summary>
        /// Reads come from the control, but writes go only to the base class and never reach the
        /// control.
        /// </summary>
        public override string GuiValue
        {
            get
            {
                return DControl.GuiValue();
            }
            set
            {
                base.GuiValue = value;
            }
        }
        public TranscoderSetup()
        {
            m_control = new TranscoderSetupControl(this);
        }
    }
}
