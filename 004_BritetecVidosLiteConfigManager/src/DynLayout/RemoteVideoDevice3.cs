/*
 * Wraps a remote video device panel control as a layout element. A lazily built class descriptor,
 * shared by all instances, maps the type name to a factory method. Value, write, error and reset
 * calls are forwarded to the control made in the constructor.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class RemoteVideoDevice3 : DynControl<RemoteVideoDeviceControl3>
    {
        private static ClassInfo m_classInfo;

        public override ClassInfo ClassInfo => GetClassInfo();

        /// <summary>
        /// The attributes argument is not read, so each call returns a new element.
        /// </summary>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new RemoteVideoDevice3();
        }

        public static ClassInfo GetClassInfo()
        {
            // Built once on first request and then reused, so the ClassInfo property always
            // returns the same descriptor object.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("RemoteVideoDevice3");
                m_classInfo.createControl = DynLayout.RemoteVideoDevice3.CreateDynControl;
            }

            return m_classInfo;
        }

        public override void LoadValues()
        {
            // Reset runs before LoadValues, so each load starts from a cleared panel.
            DControl.Reset();
            DControl.LoadValues();
        }

        public override void AddValue(string id, object val, ValueOptions vo = null)
        {
            DControl.SetValue(id, val, vo);
        }

        public override void ValueWritten(string id, ValueOptions vo)
        {
            DControl.ValueWritten(id, vo);
        }

        public override void RWError(string id, ValueOptions vo)
        {
            DControl.RWError(id, vo);
        }

        public override void SaveValues()
        {
        }

        public override void Reset()
        {
            DControl.Reset();
        }


        public RemoteVideoDevice3()
        {
            m_control = new RemoteVideoDeviceControl3(this);
        }
    }
}
