/*
 * The profile state of one
 * recording-scheduler sheet (TabPageRecScheduler): which schedule functions are in use (recording,
 * VCA, scene mode) and their profile names, the selected profile that the editor paints, and the
 * profiles the sheet uses. It is not shown itself; the profile choice is the TimePeriodsControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class MultiProfile : Control, IProfileEditor
    {
        private readonly List<int> m_usedProfiles = new List<int>();
        private int m_selected;

        public event Action valueChanged;
        public event Action<int> selectionChanged;

        public bool UseRecording { get; set; }
        public bool UseVCA { get; set; }
        public bool UseSceneMode { get; set; }
        public bool VcaDisabled { get; set; }
        public bool SceneModeDisabled { get; set; }

        public SortedDictionary<int, string> RecordingProfileNames { get; set; } = new SortedDictionary<int, string>();
        public Dictionary<int, string> VCAProfileNames { get; set; } = new Dictionary<int, string>();
        public Dictionary<int, string> SceneModeNames { get; set; } = new Dictionary<int, string>();

        /// <summary>The profiles the sheet uses, in the order they were first used.</summary>
        public IEnumerable<int> CurrentIndexes
        {
            get { return m_usedProfiles; }
        }

        public int SelectedItem
        {
            get { return m_selected; }
        }

        public void SetSelected(int id, bool selected)
        {
            int old = m_selected;
            m_selected = selected ? id : (m_selected == id ? 0 : m_selected);
            if (m_selected != old)
            {
                selectionChanged?.Invoke(m_selected);
            }
        }

        /// <summary>Back to no profile selected and none used.</summary>
        public void Clear()
        {
            m_selected = 0;
            m_usedProfiles.Clear();
        }

        /// <summary>Forgets which profiles are in use.</summary>
        public void ClearCache()
        {
            m_usedProfiles.Clear();
        }

        public void RemoveGroup(int index)
        {
            if (m_usedProfiles.Remove(index))
            {
                valueChanged?.Invoke();
            }
        }

        public Color GetColor(int value)
        {
            return TabPageRecScheduler.GetColorForProfile(value);
        }

        /// <summary>The selected profile was painted: it is now in use.</summary>
        public void ActiveProfileUsed()
        {
            if (m_selected != 0 && !m_usedProfiles.Contains(m_selected))
            {
                m_usedProfiles.Add(m_selected);
            }
        }

        public void UpdateGUI()
        {
            Invalidate();
        }
    }
}
