/*
 * A schedule editor built on ScheduleControlBase with a ValueListEditor as its time-period list.
 * The parameterized constructor passes its settings to the base, keeps the list position and sets
 * translated button labels.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class ScheduleControl : ScheduleControlBase<ValueListEditor>
    {
        protected Position m_timePeriodsControlPosition;

        private static string tr(string text)
        {
            return Translator.Translate("ScheduleControl", text);
        }

        public ValueListEditor TimePeriods
        {
            get
            {
                // Exposes the base's m_profilesList.
                return m_profilesList;
            }
        }

        /// <summary>
        /// Leaves the button labels and m_timePeriodsControlPosition at their defaults.
        /// </summary>
        public ScheduleControl()
        {
        }
        
        public ScheduleControl(SheetModeEnum sheetMode, WeekTimeEdit.EditorSize size, int timePeriodsCount, bool moveAllowed, bool removeAllowed, bool supportsEnabling, Position timePeriodsControlPosition)
            : base(7, sheetMode, (int)size, timePeriodsCount, moveAllowed, removeAllowed, supportsEnabling, false)
        {
            m_timePeriodsControlPosition = timePeriodsControlPosition;
            m_button1.Text = tr("Add...");
            m_button2.Text = tr("Delete...");
            m_button3.Text = tr("Select All");
            m_button4.Text = tr("Clear All");
        }
        
        /// <summary>
        /// Empty, so timePeriodsCount has no effect at this level.
        /// </summary>
        protected override void InitTimePeriods(int timePeriodsCount)
        {
        }

        public override void Reset()
        {
            base.Reset();
        }
    }
}
