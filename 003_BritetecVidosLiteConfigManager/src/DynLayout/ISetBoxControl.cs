using System.Collections.Generic;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Interface for selection box controls (checkbox, combo box)
    /// </summary>
    public interface ISetBoxControl : Controls.Forms.Interfaces.IControl
    {
        /// <summary>
        /// Value mapped list of items int the control
        /// </summary>
        List<ValueMapItem> Items { get; }
        /// <summary>
        /// Value mapped list of selected items int the control
        /// </summary>
        List<ValueMapItem> SelectedItemsVM { get; }
        /// <summary>
        /// Selected Value of Control
        /// </summary>
        string SelectedValue { set; }
        /// <summary>
        /// Clears the control
        /// </summary>
        void Clear();

        /// <summary>
        /// Sets the value map items
        /// </summary>
        /// <param name="valueMap">ValueMap items</param>
        void SetValueMap(string valueMap);
        /// <summary>
        /// Returns a string consisting of all keys for the current items
        /// </summary>
        string GetValueMapKeys();
        
        /// <summary>
        /// Suppress "New" etc.
        /// </summary>
        bool SuppressEmpty { set;  }
        /// <summary>
        /// Sets the control back to the initial state, rebuilding options as currently visible
        /// </summary>
        void Reset();
    }
}
