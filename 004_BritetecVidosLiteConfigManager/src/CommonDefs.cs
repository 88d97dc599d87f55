/*
 * Shared constants and flags: the release-build switch, whether a production marker file sits next
 * to the binaries, the OEM name, translated warning texts and the expert mode hash bytes, which
 * Init prepares from the hex string.
 */
using System;
using Britetec.VidosLite.ConfigManager.Utility;
using System.Windows.Forms;
using System.IO;
using System.Windows;
using Microsoft.SqlServer.Server;
using PhotonFlowLib;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Drawing.Design;
using System.Diagnostics.Eventing.Reader;
using Britetec.VidosLite.ConfigManager.RcppTools;
using System.Security.Policy;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Json;
using Mivotra.Config.ConfigManager.Shared.Models;
using Mivotra.Config.ConfigManager.WebAppsHost.Abstractions;
using Britetec.VidosLite.ConfigManager.Design.ToolStrip;

namespace Britetec.VidosLite.ConfigManager
{
    public class CommonDefs
    {
        public const bool ReleaseBuild = true;

        public const string ProductionReleaseMarkerFileName = "production.release";

        /// <summary>
        /// Lazy checks for the marker file once, on the first read of ProductionRelease, and reuses
        /// that answer for the rest of the process.
        /// </summary>
        private static readonly Lazy<bool> s_productionRelease = new Lazy<bool>(DetectProductionRelease);

        public static bool ProductionRelease => s_productionRelease.Value;

        private static bool DetectProductionRelease()
        {
            try
            {
                return System.IO.File.Exists(
                    Path.Combine(Config.GetBinDirectory(), ProductionReleaseMarkerFileName));
            }
            catch (Exception)
            {
                // Any error while checking the bin folder counts as not a production release.
                return false;
            }
        }

        // Oem settings
        public static string OemName = IxdalinToolStripColorTable.OemName;

        public const string ExpertModeHash = "784E9906B09C7B846A3D7AE252926D3AEEDB00D7F00185B2F7E94A5DC47DBF258718857E6F25CB735891D929D1835FA8";
        /// <summary>
        /// Stays null until Init parses ExpertModeHash into bytes, so code reading it needs Init to
        /// have run first.
        /// </summary>
        public static byte[] bExpertModeHash = null;

        /// <summary>
        /// These are properties rather than fields, so each read translates again in the current UI
        /// language.
        /// </summary>
        public static string DefaultWarningRemoveDevice => tr("Selected items will be deleted.");
        public static string EnhanceWarningRemoveDevice => tr("The allocation to the recorder will be removed and corresponding recordings will be deleted. \n\nDo you want to continue?");

        /// <summary>
        /// CommonCall bool value for setting other methods call
        /// </summary>
        public static bool IsConfigManager
        {
            get
            {
                // True unless MainStartup.m_library is set, in which case code checking
                // IsConfigManager takes its non-ConfigManager path.
                bool retVal = true;

                if (MainStartup.m_library)
                {
                    retVal = false;
                }

                return retVal;
            }
        }

        static private string tr(string text)
        {
            return Britetec.Translator.Translate("CommonDefs", text);
        }

        public static void Init()
        {
            bExpertModeHash = Ut.ParseAsciiHexToByteArr(ExpertModeHash, 0, 0);
        }
    }
}
