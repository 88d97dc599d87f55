/*
 * Holds shared constants for the dynamic settings pages and two helpers that translate text
 * through Britetec.Translator.Translate with a context. The one-argument overload always uses the
 * "PropertySheetSet" context, so text from any other context must go through the two-argument
 * form.
 */
using DevComponents.DotNetBar.Controls;
using DevComponents.DotNetBar;
using DevComponents.AdvTree;
using MivoTra.VideoSystems.RcppNet.Abstractions;
using MivoTra.VideoSystems.RcppNet.Wrapper;
using Microsoft.Win32;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        #region Constants
        /// <summary>
        /// The command code is a raw number cast to OpCode rather than a named enum member.
        /// </summary>
        public const OpCode CONF_PTZ_CONTROLLER_AVAILABLE = (OpCode)173080624u;

        private const int defStreams = 2;

        /// <summary>
        /// The three flags are combined with bitwise OR, so any privilege not listed here stays
        /// unset.
        /// </summary>
        public const DCUserPrivileges DefaultControlUserPrivileges = DCUserPrivileges.ReadSettings | DCUserPrivileges.EditSettings | DCUserPrivileges.LiveVideo;
        #endregion

        #region Public methods

        /// <summary>
        /// Translate the text to the active language, using the property sheet context.
        /// </summary>
        public static string tr(string text)
        {
            return Britetec.Translator.Translate("PropertySheetSet", text);
        }

        /// <summary>
        /// Translate the text for a corresponding context to active language.
        /// </summary>
        public static string tr(string context, string text)
        {
            // The context is passed through unchanged.
            return Britetec.Translator.Translate(context, text);
        }
        #endregion
    }
}
