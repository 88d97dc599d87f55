using System;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    public static class CaAPI
    {
        private const string CaAPI_LibraryPath = @"Ixdalin.CameraCalibration\bin64\CameraCalibration.dll";

        // Flags
        public const UInt64 FLAG_USE_CJK_SYSTEM_FONTS_VIA_LOCALE = 1u;

        /// <summary>
        /// FontFamily
        /// </summary>
        public struct FontFamilyDesc
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string name;
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string path;
            public float scaling;
        };

        /// <summary>
        ///  create with this Description
        /// </summary>
        public struct Desc
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string host_application_id;       /**< Microsoft Store GUID, MacOS AppStore code w/o Team ID, Android app package, Windows 32-bit / 64-bit EXE process name */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string storage_user_cache_path;        /**< Folder for temporary files */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string storage_user_app_data_path;     /**< Folder for local logfile and Self-Service Status file */
            [MarshalAs(UnmanagedType.LPStr)]
            public string language;                   /**< Language name, e.g. English (US), Deutsch (empty selects system) */
            public FontFamilyDesc fonts_family_light;
            public FontFamilyDesc fonts_family_regular;
            public FontFamilyDesc fonts_family_regular_italic;
            public FontFamilyDesc fonts_family_medium;
            public FontFamilyDesc fonts_family_bold;
            public FontFamilyDesc fonts_family_regular_cjk;
            public FontFamilyDesc fonts_family_bold_cjk;
            public UInt64 flags;
        };

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICreate")]
        public static extern IntPtr Create(IntPtr parent_window_hwnd, ref Desc desc);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDestroy")]
        public static extern void Destroy(IntPtr inst);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetWindowSize")]
        public static extern void SetWindowSize(IntPtr ca_inst, int w, int h, int dpi);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPINotifyDPIChanged")]
        public static extern void NotifyDPIChanged(IntPtr ca_inst, int old_dpi, int new_dpi);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIAttachWindow")]
        public static extern void AttachWindow(IntPtr ca_inst, IntPtr parent_window_hwnd);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDetachWindow")]
        public static extern void DetachWindow(IntPtr ca_inst);

        public struct ProjectDesc
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string project_name_utf8;    /**< must be nonempty */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string file_path_abs_utf8;       /**< absolute path on local system, must exist and be nonempty */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string password_utf8;    /**< only used if project file AND cameras support it, empty value means no encryption */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_utf8; /**< must be nonempty */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_username_utf8;    /**< optional, can be empty */
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_password_utf8;    /**< optional, can be empty */
            [MarshalAs(UnmanagedType.LPStr)]
            public string mac_address;      /**< must be complete mac address on all supported devices. null is allowed to inform user later about the need of a mac address */
            public int video_line;                  /**< which of the 3 currently supported video lines is used. null, 0 or a value smaller than 1 will default to line 1 - the primary line */
        };

        // Idle variants
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPILoadOrCreateProject")]
        public static extern int LoadOrCreateProject(IntPtr ca_inst, ref ProjectDesc desc);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIUnloadProject")]
        public static extern void UnloadProject(IntPtr ca_inst);

        // Project Loaded variants
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISaveProject")]
        public static extern int SaveProject(IntPtr ca_inst, [MarshalAs(UnmanagedType.LPUTF8Str)] string file_path, [MarshalAs(UnmanagedType.LPUTF8Str)] string password);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIShowCalibrationSaveToDeviceDialog")]
        public static extern int ShowCalibrationSaveToDeviceDialog(IntPtr ca_inst);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIIsShowingCalibrationSaveToDeviceDialog")]
        public static extern int IsShowingCalibrationSaveToDeviceDialog(IntPtr ca_inst);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIHasUnsavedChanges")]
        public static extern int HasUnsavedChanges(IntPtr ca_inst);

        // Query information
        public enum ProjectWorkingState : int
        {
            /**
            * The working state of the project couldn't be determined.
            * Causes: Not connected to the target, authentication problems, or invalid responses from the target.
            */
            Unknown = -1,
            Incomplete = 0, /**< No project active on the target. */
            Available = 1, /**< A project is available, but not active. */
            ActiveOnDevice = 2, /**< A project is active and can be used. */
        }

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIGetProjectWorkingState")]
        public static extern int GetProjectWorkingState(IntPtr ca_inst);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICheckSystemRequirements")]
        public static extern int CheckSystemRequirements();

        public enum ProxyMode
        {
            Off = 0,
            Manual,
            System,
            PAC
        }

        public struct ProxyConfig
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string hostname;
            public int port;
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string pac;
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string exceptions;
            public ProxyMode mode;
        }

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetProxyConfig")]
        public static extern void SetProxyConfig(IntPtr ca_inst, ProxyConfig proxy_config);
    }
}
