/*
 * The Windows Forms bit mask
 * editor that DynBitMaskEditorBase registers as "bitmaskeditor". It fills the base's hooks: one
 * check box per bit, titled with its bit number, laid out in "cols" columns; a changed box marks
 * the editor as changed.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynBitMaskEditor : DynBitMaskEditorBase<FlowLayoutPanel>
    {
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynBitMaskEditor();
        }

        public DynBitMaskEditor()
        {
            DControl.AutoSize = true;
            DControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        protected override void CreateCheckBoxArray()
        {
            m_checkBox = new IDynCheckBox[m_bitsCount];
            for (int i = 0; i < m_bitsCount; i++)
            {
                var cb = new DynCheckBox();
                ((CheckBox)cb.Control).Text = (m_startBit + i).ToString();
                cb.valueChanged += c => SetValueChanged();
                m_checkBox[i] = cb;
                AddControl(cb);
                DControl.Controls.Add(cb.Control);
            }
        }

        protected override void RemoveCheckBoxArray()
        {
            foreach (IDynCheckBox cb in m_checkBox)
            {
                RemoveControl(cb);
                DControl.Controls.Remove(cb.Control);
            }
            m_checkBox = new IDynCheckBox[0];
        }

        protected override void AlignCheckBoxArray()
        {
            RemoveCheckBoxArray();
            CreateCheckBoxArray();
            for (int i = 0; i < m_checkBox.Length; i++)
                DControl.SetFlowBreak(m_checkBox[i].Control, m_cols > 0 && (i + 1) % m_cols == 0);
        }
    }
}
