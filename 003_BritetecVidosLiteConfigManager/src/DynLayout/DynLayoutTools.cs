/*
 * Groups shared constants and translation helpers for the dynamic layout code: an opcode, a
 * default privilege set, configuration keys, and two wrappers around Translator.Translate.
 */
using Newtonsoft.Json.Linq;
using Britetec.Shared;
using Britetec.CFGLib;
using System.Windows.Forms;
using Britetec.DCApplicationControl;
using Britetec.DragAndDropLib;
using Britetec.ModuleLib;
using Britetec.RcpPlus;
using Britetec.UILib;
using Britetec.VidosLite.Common.Store;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.MsgQProtocol;
using Britetec.VidosLite.Protocol;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynMultiDCsHelper;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial class DynLayoutTools
    {
        private const int maxStreams = 255;
        private const int defStreams = 2;

        /// <summary>
        /// A raw value cast to OpCode, so it can be used even if OpCode has no named member for it.
        /// </summary>
        public const OpCode CONF_PTZ_CONTROLLER_AVAILABLE      = (OpCode)0x0A510030;

        /// <summary>
        /// Combines three flags with bitwise OR, so a check for any one of them passes against this
        /// value.
        /// </summary>
        public const DCUserPrivileges DefaultControlUserPrivileges = DCUserPrivileges.ReadSettings | DCUserPrivileges.EditSettings | DCUserPrivileges.LiveVideo;
        /// <summary>
        /// Always uses the "PropertySheetSet" context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("PropertySheetSet", text);
        }

        /// <summary>
        /// Use this overload for text that belongs to a different translation context.
        /// </summary>
        public static string tr(string context, string text)
        {
            return Translator.Translate(context, text);
        }

        internal const string UnrestrictedQuickConfig = "/config/ConfigManager/Advanced/webapphost/unrestrictedquickconfig";

        internal const string WebAppSimpleconfiguration = "vs-webapp-simple-configuration";
    }
}
