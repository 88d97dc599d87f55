/*
 * Contracts between privacy mask logic and its Windows Forms view. A view creates a page for each
 * call with a video line and a last line, reports the selected page, and is finished with the
 * owning IPrivacyMaskDynControl. Each page lets its logic read and set checkboxes, combo boxes and
 * visibility by PageElements value instead of by control reference.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    using Controls;
    using Controls.DynLayout.SpecialControls.PrivacyMasks;
    public interface IPrivacyMasksPage
    {
        int GetItemCountForComboBox(PageElements element);
        int GetSelectedIndexForComboBox(PageElements element);
        bool GetCheckBoxChecked(PageElements element, int additionalDesc);
        int GetIdOfSelectesComboBoxItem(PageElements element);
        /// <summary>
        /// Same lookup as the overload above, but with an explicit item index.
        /// </summary>
        int GetIdOfSelectesComboBoxItem(PageElements element, int index);
        void SetControlVisible(PageElements element, bool visible);
        void SetSelectedIndexForComboBox(PageElements element, int selectedIndex);
        void SetControlEnabled(PageElements element, bool enabled);
        void SetCheckBoxAMVisible(int index, bool visible);
        void SetCheckBoxChecked(PageElements element, bool isChecked, int additionalDesc);
        void SelectComboBoxItemById(PageElements element, int id);
        void InitCheckBox(int index, int xpos);
        void AddItemToComboBox(PageElements element, string strVal,
            int index);
        void SetDefinedMasks(List<int> masks);

        void ControlTimer(bool active);

        bool Enabled { get; set; }

        PrivacyMasksPageLogic Logic { get; }
        IGridBox GridBox { get; }
        ComboBox MaskSelector { get; }

        void ResizePanels();
        void SavePrMaskThreshold(Int32 val);

    }
    public interface IPrivacyMasksView
    {

        IDynControl Logic { get; }

        bool Enabled { get; set; }

        IPrivacyMasksPage
            CreatePage(int videoLine, int lastLine);
        int
            GetSelectedPageID();


        bool                            Visible { set; get; }

        bool ContainsSubControl(string id);
        /// <summary>
        /// Takes the owning control group, whose Pages dictionary maps int keys to these pages.
        /// </summary>
        void FinishControlCreation(IPrivacyMaskDynControl parent);
    }
}
