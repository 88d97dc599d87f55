
/*
 * Registers the "recordingscheduler" dynamic control type, whose factory builds a
 * RecordingScheduler3.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class Scheduler
    {
        private static string tr(string text) => Translator.Translate("RecordingScheduler2", text);

        public static ClassInfo GetClassInfo() {
            ClassInfo ci = new ClassInfo();
            ci.SetName("recordingscheduler");
            ci.SetProperties(DCProperties.UserPrivileges);
            ci.createControl = CreateDynControl;
            return ci;
        }

        public static IDynControl CreateDynControl(Attributes a) {
            // Attributes are ignored; the scheduler receives a factory that creates a
            // FormsRecordingScheduler for a given parent.
            return new RecordingScheduler3<FormsRecordingScheduler>(parent => new FormsRecordingScheduler(parent));
        }
    }
}
