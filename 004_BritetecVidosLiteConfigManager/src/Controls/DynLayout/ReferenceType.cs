using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout
{
    /// <summary>
    /// The different allowed types of target references.
    /// </summary>
    public enum ReferenceType
    {
        /// <summary>
        /// Unknown string
        /// </summary>
        Unknown,

        /// <summary>
        /// NumDescriptor (eg 13_0)
        /// </summary>
        NumDescriptor,

        /// <summary>
        /// GroupNumdescriptor
        /// </summary>
        GroupNumDescriptor,

        /// <summary>
        /// Attribute
        /// </summary>
        Attribute
    }
}
