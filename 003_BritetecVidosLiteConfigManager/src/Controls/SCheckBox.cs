/*
 * A checkbox that merges the values of several sources. The first Value assignment sets the check,
 * and a later differing value switches it to Indeterminate and locks it there until the user
 * clicks it or Reset runs. m_init blocks CheckedChanged handling during changes made in code, so
 * only user edits set IsValueChanged and raise valueCheckBoxChanged.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    using Britetec.VidosLite.ConfigManager.DynLayout;
    using System;
    using System.Windows.Forms;

    public class SCheckBox : CheckBox
    {
        public event ValueChangedEvent valueCheckBoxChanged;

        /// <summary>
        /// Starts true, so clicks before the first Value assignment or Reset are not reported as
        /// changes.
        /// </summary>
        private bool m_init = true;
        private bool m_firstValue = true;
        private bool m_multipleValue = false;
        private bool m_valueChanged = false;

        public bool Value
        {
            get
            {
                return this.Checked;
            }
            set
            {
                // Once mixed, further values are ignored. For example, true, false, true gives
                // Indeterminate after the second value, and the third changes nothing.
                if (m_multipleValue)
                {
                    return;
                }
                m_init = true;
                if (m_firstValue == false)
                {
                    if (Checked != value)
                    {
                        m_multipleValue = true;
                        // m_init is still true here, so any CheckedChanged raised by the switch is
                        // ignored.
                        CheckState = CheckState.Indeterminate;
                        m_init = false;
                        return;
                    }
                }
                else
                {
                    m_firstValue = false;
                }
                this.Checked = value;
                m_init = false;
            }
        }

        public bool MultipleValue
        {
            get
            {
                return m_multipleValue;
            }
        }

        public bool IsValueChanged
        {
            get
            {
                return m_valueChanged;
            }
            set
            {
                m_valueChanged = value;
            }
        }

        public SCheckBox()
        {
            CheckedChanged += this_CheckedChanged;
        }

        private void this_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init)
            {
                return;
            }
            // A user click out of the Indeterminate state ends the mixed state.
            if (m_multipleValue)
            {
                m_multipleValue = false;
            }
            m_valueChanged = true;
            if (valueCheckBoxChanged != null)
            {
                valueCheckBoxChanged();
            }
        }

        public void Reset()
        {
            m_init = true;
            m_multipleValue = false;
            m_valueChanged = false;
            m_firstValue = true;
            // Done with m_init set, so clearing the check is not reported as a user change.
            Checked = false;
            m_init = false;
        }

        public IDynControl DynControl
        {
            get
            {
                return null;
            }
        }

        public delegate void ValueChangedEvent();
    }
}
