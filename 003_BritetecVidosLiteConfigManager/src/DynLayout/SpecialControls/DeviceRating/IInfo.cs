/*
 * Contract for rating info about an Entry: settable delegates map an Entry to a DeviceRating or to
 * display text, alongside read-only, multiple-selection and reset members.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.DeviceRating
{
    public interface IInfo
    {
        /// <summary>
        /// Indicates whether multiple values are selected
        /// </summary>
        bool Multiple { get; }
        string ValueString { get; }
        string DisplayString { get; }
        bool ReadOnly { get; set; }
        void Reset();
        Func<Entry, DeviceRating> RatingMethod { get; set; }
        Func<Entry, string> DisplayMethod { get; set; }
        Entry Entry { get; set; }
        DeviceRating Rating { get; }
    }
}
