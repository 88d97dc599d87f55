/*
 * P/Invoke bindings to a native camera calibration library. A caller fills a Desc and calls Create
 * with a parent window handle to get an instance pointer. The caller then sizes, attaches or
 * detaches the native window, loads or creates a project from a ProjectDesc, checks unsaved
 * changes and working state, and saves. At the end it unloads the project and calls Destroy.
 * CheckSystemRequirements needs no instance, so it can run before Create. Each struct uses
 * sequential layout, so its field order must match the native declarations.
 */
using System;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    /// <summary>
    /// Static and stateless on the managed side; the IntPtr from Create is the only handle and must
    /// be passed to every instance call.
    /// </summary>
    public static class CaAPI // partially generated from ca_c_api.h
    {
        /// <summary>
        /// DllImport resolves this relative path on the first call to any entry point, so a missing
        /// or unloadable library shows up only then, as a DllNotFoundException or
        /// BadImageFormatException from that call.
        /// </summary>
        private const string CaAPI_LibraryPath = @"Mivotra.CameraCalibration\bin64\CameraCalibration.dll";

        /// <summary>
        /// Sequential layout with Pack 8 keeps the fields in declared order at native alignment;
        /// inserting or reordering fields shifts every offset that Create reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
        public struct Desc
        {
            /// Identifier of the host application, for web calls etc.
            [MarshalAs(UnmanagedType.LPStr)]
            public string host_application_id;
            /// Specifies the storage location for project caching files; this should be a per-user storage;
            /// physical store might be refreshed if unused, ensure 512MB free space; can be NULL.
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string storage_user_cache_path;
            /// Specifies the storage location for project storage files; this should be a per-user storage;
            /// contents might not be lost; can be NULL.
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string storage_user_app_data_path;
            /// Sets the language of the GUI window as an ISO-639-1 code.
            [MarshalAs(UnmanagedType.LPStr)]
            public string language;
            /// <summary>
            /// Seven font family descriptors are embedded by value, so each adds its full size to
            /// Desc and their order is part of the layout.
            /// </summary>
            public FontFamilyDesc fonts_family_light;
            public FontFamilyDesc fonts_family_regular;
            public FontFamilyDesc fonts_family_regular_italic;
            public FontFamilyDesc fonts_family_medium;
            public FontFamilyDesc fonts_family_bold;
            public FontFamilyDesc fonts_family_regular_cjk;
            public FontFamilyDesc fonts_family_bold_cjk;
            /// <summary>
            /// A bit field: setting it to FLAG_USE_CJK_SYSTEM_FONTS_VIA_LOCALE (1) sets bit 0, and
            /// 0 sets no flags.
            /// </summary>
            public UInt64 flags;
        }

        /// <summary>
        /// Bit 0 of Desc.flags; combine it with other bits by bitwise or.
        /// </summary>
        public const UInt64 FLAG_USE_CJK_SYSTEM_FONTS_VIA_LOCALE = 1;

        /// <summary>
        /// GetProjectWorkingState returns a plain int. Casting it to this enum gives -1 for Unknown
        /// up to 2 for ActiveOnDevice, and any other number casts without error to an unnamed
        /// value.
        /// </summary>
        public enum ProjectWorkingState
        {
            Unknown = -1,
            Incomplete = 0,
            Available = 1,
            ActiveOnDevice = 2
        };

        /// <summary>
        /// In a 64-bit process this is two 8-byte pointers plus a 4-byte float, padded to 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
        public struct FontFamilyDesc
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string name; ///< UTF-8

            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string path; ///< UTF-8 caller retains pointer if not NULL

            /// <summary>
            /// Scale factor for this font family, marshalled as a 4-byte float.
            /// </summary>
            public float scaling;
        }

        /// <summary>
        /// No Pack is given, so default packing applies; the struct goes by ref to
        /// LoadOrCreateProject.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ProjectDesc
        {
            /// Project Name
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string project_name_utf8;

            /// Absolute path to project file
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string file_path_abs_utf8;

            /// optional, used for encrypting project file if password is set, do not use this for storing
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string password_utf8;

            /// optional, ip address or web url for camera to connect to
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_utf8;

            /// optional, username for camera to connect to
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_username_utf8;

            /// optional, password for camera to connect to
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string uri_password_utf8;

            /// optional, NULL or mac address
            [MarshalAs(UnmanagedType.LPStr)]
            public string mac_address;

            /// if an input-video-system from previously set project was provided, ignored otherwise (1-indexed; PAL < -1, no input video system)
            public int video_line;
        };
        
        /// <summary>
        /// Numbered 0 to 3 in declaration order; Off is 0, so a ProxyConfig left at its defaults
        /// has mode Off.
        /// </summary>
        public enum ProxyMode
        {
            Off,
            Manual,
            System,
            PAC
        };

        /// <summary>
        /// Passed by value to SetProxyConfig, so the marshaller makes native copies of its strings
        /// that last only for that call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ProxyConfig
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string hostname;
            public int port;
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string pac;
            [MarshalAs(UnmanagedType.LPUTF8Str)]
            public string exceptions;
            /// <summary>
            /// Marshals as a 32-bit int, the enum's underlying type.
            /// </summary>
            public ProxyMode mode;
        };

        // Create an instance on the specified HWND with the provided description.
        // The returned instance needs to be destroyed via Destroy at program exit.
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICreate")]
        public static extern IntPtr Create(IntPtr parent_window_hwnd, ref Desc desc);

        // Destroy the specified API instance.
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDestroy")] 
        public static extern void Destroy(IntPtr inst);

        /// <summary>
        /// Width, height and dpi go together; the instance must come from Create and must not yet
        /// have been passed to Destroy.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetWindowSize")]
        public static extern void SetWindowSize(IntPtr ca_inst, int w, int h, int dpi);

        /// <summary>
        /// Takes both the old and the new dpi, for example 96 and 144 when moving to a display at
        /// 150 percent.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPINotifyDPIChanged")]
        public static extern void NotifyDPIChanged(IntPtr ca_inst, int old_dpi, int new_dpi);

        /// <summary>
        /// Takes a new parent handle for an existing instance; DetachWindow is its counterpart.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIAttachWindow")]
        public static extern void AttachWindow(IntPtr ca_inst, IntPtr parent_window_hwnd);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDetachWindow")]
        public static extern void DetachWindow(IntPtr ca_inst);

        // Load the project provided in the project description; creates a new project if file path does not exist; a project uri needs to be supplied to initiate a session with that camera; if file path is NULL, no session is started.
        //ATTENTION: this API assumes synchronous behavior (e.g. file IO and http/https calls may be executed within this function sereval seconds).
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPILoadOrCreateProject")]
        public static extern int LoadOrCreateProject(IntPtr ca_inst, ref ProjectDesc desc);

        // Unload the currently loaded project; stops the session.
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIUnloadProject")] 
        public static extern void UnloadProject(IntPtr ca_inst);

        // Save the current loaded project in its absolute file path with using the given encryption password.
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISaveProject")]
        public static extern int SaveProject(IntPtr ca_inst,
                                             [MarshalAs(UnmanagedType.LPUTF8Str)] string file_path,
                                             [MarshalAs(UnmanagedType.LPUTF8Str)] string password);

        // Shows the "Transfer to Device" dialog
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIShowCalibrationSaveToDeviceDialog")]
        public static extern int ShowCalibrationSaveToDeviceDialog(IntPtr ca_inst);

        // Checks if the "Transfer to Device" dialog is active
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIIsShowingCalibrationSaveToDeviceDialog")]
        public static extern int IsShowingCalibrationSaveToDeviceDialog(IntPtr ca_inst);
        
        /// <summary>
        /// Returns a raw int; the binding does not map it to bool, so callers compare it
        /// themselves.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIHasUnsavedChanges")]
        public static extern int HasUnsavedChanges(IntPtr ca_inst);

        /// <summary>
        /// A raw int that casts to ProjectWorkingState.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIGetProjectWorkingState")]
        public static extern int GetProjectWorkingState(IntPtr ca_inst);


        // Check the systems compatibility, i.e. whether the system matches all minimum requirements like available graphics, etc.
        // Will return EXIT_SUCCESS if the current system is compatible or EXIT_FAILURE if the system is not compatible. If the system is not compatible a message box might be shown outlining the issue.
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICheckSystemRequirements")]
        public static extern int CheckSystemRequirements();

        /// <summary>
        /// ProxyConfig goes by value, unlike ProjectDesc, so nothing the native side writes to it
        /// comes back.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetProxyConfig")]
        public static extern void SetProxyConfig(IntPtr ca_inst, ProxyConfig proxy_config);
    }
}
