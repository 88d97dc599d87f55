namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public interface IDynGenControl
    {
        /// <summary>
        /// Unique Control ID
        /// </summary>
        string ID { get; set; }
        /// <summary>
        /// ControlBase key (attribute)
        /// </summary>
        /// <remarks>For generic control this attribute contains renm.</remarks>
        string Key { get; set; }
        /// <summary>
        /// ControlBase Attributes in XML form
        /// </summary>
        /// <remarks>For generic control this attribute contains ValueMap.</remarks>
        string ControlXml { get; set; }
        /// <summary>
        /// Value
        /// </summary>
        string Value { get; set; }
        /// <summary>
        /// Did the value cange in local model
        /// </summary>
        bool Changed { get; set; }
        /// <summary>
        /// Value the local model has been changed to
        /// </summary>
        string NewValue { get; set; }
    }
}
