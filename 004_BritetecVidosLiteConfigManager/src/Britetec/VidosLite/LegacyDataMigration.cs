/*
 * Moves a user's data from the former product's home folders and registry keys into the current
 * ones, once per user. Later it rewrites saved settings paths that still point into the old
 * folders. Run copies registry values and then file trees, and writes a done marker under the
 * current registry root only when both succeed, so a partial migration is retried at the next
 * start. RebaseSavedPaths runs only once that marker exists, and sets its own marker so the
 * rewrite happens once. Existing destination values and files are never overwritten, and copying
 * reports through a throttled progress callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Britetec.VidosLite.ConfigManager.Design.ToolStrip;

namespace Britetec.VidosLite
{
  public static class LegacyDataMigration
  {
    private const string LegacyHomeDir = "\\Ixdalin\\VIDOS";

    private const string LegacyRegistryRoot = "Software\\Ixdalin";

    private const string LegacyConfigurationManagerKey = "Software\\Ixdalin\\ConfigurationManager";

    private const string LegacyConfigManagerKey = "Software\\Ixdalin\\ConfigManager";

    private const string RegistryRoot = "Software\\MIVOTRA\\ConfigurationManager";

    /// <summary>
    /// Registry value under the current root whose presence means migration finished; Run, MarkDone
    /// and RebaseSavedPaths read or write it as a DWORD of 1.
    /// </summary>
    private const string DoneValue = "LegacyDataMigrated";

    /// <summary>
    /// Set once saved paths have been rebased, so RebaseSavedPaths rewrites them only once.
    /// </summary>
    private const string RebasedValue = "LegacySavedPathsRebased";

    private const string SystemConfigFileName = "vdb.xml";

    /// <summary>
    /// If any of these exists in the legacy conf folder but not in the current one, migration
    /// counts as pending and Run returns false.
    /// </summary>
    private static readonly string[] RequiredConfigFiles = new string[]
    {
      "AppConfig.xml",
      "vdb.xml"
    };

    /// <summary>
    /// Top-level folders of each legacy root that are neither counted nor copied. The check applies
    /// only directly under the root, so a nested folder with one of these names is still copied.
    /// </summary>
    private static readonly string[] ExcludedRootFolders = new string[]
    {
      "WebView2Cache",
      "tmp",
      "WebApps",
      "Telemetry",
      "BaseLine",
      "Log"
    };

    /// <summary>
    /// Keys of the settings that RebaseSavedPaths reads and may rewrite; only the SystemConfig
    /// entry is probed for the system config file.
    /// </summary>
    private static readonly string[] PathSettings = new string[]
    {
      "/config/ConfigManager/SystemConfig",
      "/config/directories/snapshots",
      "/config/directories/recordings",
      "/config/directories/webapps",
      "/config/directories/exportdb",
      "/config/ArchivePlayer/defaultExportPath",
      "/config/ConfigManager/General/ConfigurationRepositoryPath",
      "/config/ConfigManager/General/VcaSamplesPath",
      "/config/ConfigManager/General/CustomDeviceConfigFiles",
      "/config/ConfigManager/General/FirmwareUploadInitialDirectory",
      "/config/ConfigManager/Advanced/webapphost/webroot",
      "/config/ConfigManager/Logging/Audit/Folder",
      "/config/ConfigManager/Certificates/CA/Path"
    };

    /// <summary>
    /// Suffix of the temporary file a copy is written to before it is renamed to its final name.
    /// </summary>
    internal const string TempCopySuffix = ".migrating.tmp";

    private static string tr(string text)
    {
      return Translator.Translate("LegacyDataMigration", text);
    }

    /// <summary>
    /// Returns true when migration is complete or was not needed. Returns false only when a
    /// required config file still sits in the legacy conf folder without a copy in the current one.
    /// Every exception is swallowed and falls through to that same pending check.
    /// </summary>
    public static bool Run(Action<string> status = null)
    {
      try
      {
        // CreateSubKey opens or creates the key, so a null result means the current root could not
        // be opened at all.
        using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\MIVOTRA\\ConfigurationManager"))
        {
          if (registryKey == null)
            return !LegacyDataMigration.HasPendingRequiredConfig();
          if (registryKey.GetValue("LegacyDataMigrated") != null)
            return true;
          // The single & runs both steps even when registry migration fails, so files are still
          // copied; the marker is written only if both report full success.
          if (LegacyDataMigration.MigrateRegistry(registryKey) & LegacyDataMigration.MigrateFiles(status))
          {
            registryKey.SetValue("LegacyDataMigrated", 1, RegistryValueKind.DWord);
            return true;
          }
        }
      }
      catch (Exception)
      {
      }
      return !LegacyDataMigration.HasPendingRequiredConfig();
    }

    /// <summary>
    /// Writes the done marker without migrating anything, so later calls to Run return at once;
    /// errors are ignored.
    /// </summary>
    public static void MarkDone()
    {
      try
      {
        using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\MIVOTRA\\ConfigurationManager"))
          registryKey?.SetValue("LegacyDataMigrated", 1, RegistryValueKind.DWord);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Checks only the application-data root, whose conf folder holds the required files. Returns
    /// false when the current home does not end with the OEM home suffix and so has no legacy
    /// counterpart.
    /// </summary>
    private static bool HasPendingRequiredConfig()
    {
      string ixdalinToolStripColorTable = IxdalinToolStripColorTable.OemHomeDir;
      string legacyHome = LegacyDataMigration.GetLegacyHome(Config.GetApplicationDataDir(), ixdalinToolStripColorTable);
      return legacyHome != null && LegacyDataMigration.RequiredConfigPending(Path.Combine(legacyHome, "conf"), Config.GetConfPathAppData());
    }

    /// <summary>
    /// Example: AppConfig.xml present in legacyConfDir and absent in confDir gives true. If neither
    /// file exists in legacyConfDir, or both already exist in confDir, the result is false.
    /// </summary>
    public static bool RequiredConfigPending(string legacyConfDir, string confDir)
    {
      foreach (string requiredConfigFile in LegacyDataMigration.RequiredConfigFiles)
      {
        if (File.Exists(Path.Combine(legacyConfDir, requiredConfigFile)) && !File.Exists(Path.Combine(confDir, requiredConfigFile)))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Both legacy keys are merged into the same root, and values already present are kept, so a
    /// name in the first key wins over the same name in the second. The Appearance subkey is copied
    /// into an Appearance subkey of the current root.
    /// </summary>
    private static bool MigrateRegistry(RegistryKey root)
    {
      bool success = LegacyDataMigration.CopyFromLegacyKey("Software\\Ixdalin\\ConfigurationManager", root);
      success &=LegacyDataMigration.CopyFromLegacyKey("Software\\Ixdalin\\ConfigManager", root);
      using (RegistryKey subKey = root.CreateSubKey("Appearance"))
        success &=LegacyDataMigration.CopyFromLegacyKey("Software\\Ixdalin\\ConfigManager\\Appearance", subKey);
      return success;
    }

    /// <summary>
    /// A legacy key that does not exist counts as success, so a user without old settings still
    /// gets the done marker.
    /// </summary>
    private static bool CopyFromLegacyKey(string legacyPath, RegistryKey destination)
    {
      using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(legacyPath))
        return registryKey == null || LegacyDataMigration.CopyRegistryValues(registryKey, destination);
    }

    /// <summary>
    /// Copies only named values missing from the destination, so current settings are never
    /// replaced and the unnamed default value is skipped. Values are read unexpanded and written
    /// with their original kind, so a string with environment variables keeps them. A failing value
    /// makes the result false, but the remaining values are still copied.
    /// </summary>
    public static bool CopyRegistryValues(RegistryKey source, RegistryKey destination)
    {
      bool success = true;
      foreach (string valueName in source.GetValueNames())
      {
        if (valueName.Length != 0 && destination.GetValue(valueName) == null)
        {
          try
          {
            object value = source.GetValue(valueName, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            destination.SetValue(valueName, value, source.GetValueKind(valueName));
          }
          catch (Exception)
          {
            success = false;
          }
        }
      }
      return success;
    }

    /// <summary>
    /// Counts every pending file first so progress can show totals, then copies each legacy root
    /// into its current counterpart; the result is false if any root had a failure.
    /// </summary>
    private static bool MigrateFiles(Action<string> status)
    {
      bool success = true;
      List<KeyValuePair<string, string>> migratedRoots = LegacyDataMigration.GetMigratedRoots();
      LegacyDataMigration.CopyProgress copyProgress = new LegacyDataMigration.CopyProgress(status);
      foreach (KeyValuePair<string, string> pair in migratedRoots)
      {
        // The count skips files already present at the destination, matching what CopyTree will
        // copy.
        if (Directory.Exists(pair.Key))
          LegacyDataMigration.CountTree(pair.Key, pair.Value, copyProgress, true);
      }
      if (copyProgress.TotalFiles > 0L)
        copyProgress.Report();
      foreach (KeyValuePair<string, string> pair2 in migratedRoots)
        success &= LegacyDataMigration.CopyDirectory(pair2.Key, pair2.Value, copyProgress);
      return success;
    }

    /// <summary>
    /// Swaps the home-folder suffix for the legacy home folder. Example: newHome "C:\Data\A\B" with
    /// homeDir "\A\B" gives "C:\Data" followed by LegacyHomeDir; a newHome without that suffix
    /// gives null.
    /// </summary>
    private static string GetLegacyHome(string newHome, string homeDir)
    {
      if (!newHome.EndsWith(homeDir, StringComparison.OrdinalIgnoreCase))
        return null;
      return newHome.Substring(0, newHome.Length - homeDir.Length) + "\\Ixdalin\\VIDOS";
    }

    /// <summary>
    /// Pairs each legacy home (key) with the current folder it migrates into (value), for the
    /// application-data and personal folders. Folders without the OEM suffix are left out, so the
    /// list may be empty.
    /// </summary>
    private static List<KeyValuePair<string, string>> GetMigratedRoots()
    {
      string oemHomeDir = IxdalinToolStripColorTable.OemHomeDir;
      List<KeyValuePair<string, string>> roots = new List<KeyValuePair<string, string>>();
      foreach (string folder in new string[]
      {
        Config.GetApplicationDataDir(),
        Config.GetPersonalPath()
      })
      {
        string legacyHome = LegacyDataMigration.GetLegacyHome(folder, oemHomeDir);
        if (legacyHome != null)
          roots.Add(new KeyValuePair<string, string>(legacyHome, folder));
      }
      return roots;
    }

    /// <summary>
    /// Returns at once when the done marker is missing or the rebased marker is already set. The
    /// rebased marker is set only when RebaseAndSave succeeds, so a failed save is retried next
    /// time; exceptions are swallowed.
    /// </summary>
    public static void RebaseSavedPaths(Func<string, string> getValue, Action<string, string> setValue, Func<bool> save)
    {
      try
      {
        using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey("Software\\MIVOTRA\\ConfigurationManager"))
        {
          if (registryKey == null || registryKey.GetValue("LegacyDataMigrated") == null || registryKey.GetValue("LegacySavedPathsRebased") != null)
            return;
          if (LegacyDataMigration.RebaseAndSave(getValue, setValue, save, LegacyDataMigration.GetMigratedRoots()))
            registryKey.SetValue("LegacySavedPathsRebased", 1, RegistryValueKind.DWord);
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// True when nothing needed rewriting, in which case save is not called, or when the rewritten
    /// settings were saved.
    /// </summary>
    public static bool RebaseAndSave(Func<string, string> getValue, Action<string, string> setValue, Func<bool> save, IList<KeyValuePair<string, string>> roots)
    {
      return !LegacyDataMigration.RebaseSavedPaths(getValue, setValue, roots) || save();
    }

    /// <summary>
    /// Reads each entry of PathSettings through getValue and writes back only those RebasePath
    /// could map; returns whether any setting changed. With no roots nothing is read.
    /// </summary>
    public static bool RebaseSavedPaths(Func<string, string> getValue, Action<string, string> setValue, IList<KeyValuePair<string, string>> roots)
    {
      bool changed = false;
      if (roots.Count == 0)
        return changed;
      foreach (string setting in LegacyDataMigration.PathSettings)
      {
        string rebasedPath = LegacyDataMigration.RebasePath(getValue(setting), roots, setting == "/config/ConfigManager/SystemConfig" ? "vdb.xml" : null);
        if (rebasedPath != null)
        {
          setValue(setting, rebasedPath);
          changed = true;
        }
      }
      return changed;
    }

    /// <summary>
    /// Maps a path under a legacy root to the same relative path under the matching current root.
    /// Returns null when no root matches or the mapped location does not exist, so the caller
    /// leaves the setting unchanged.
    /// </summary>
    public static string RebasePath(string path, IEnumerable<KeyValuePair<string, string>> roots, string probeFile = null)
    {
      if (string.IsNullOrWhiteSpace(path))
        return null;
      foreach (KeyValuePair<string, string> pair in roots)
      {
        string root = pair.Key.TrimEnd(new char[]
        {
          '\\',
          '/'
        });
        // A match needs the root followed by a separator, or the exact root, compared without
        // case. So root "C:\Old" matches "C:\Old\conf" and "C:\Old" but not "C:\Older".
        if (path.Length > root.Length ? path.StartsWith(root, StringComparison.OrdinalIgnoreCase) && (path[root.Length] == '\\' || path[root.Length] == '/') : path.Equals(root, StringComparison.OrdinalIgnoreCase))
        {
          // Example: root "C:\Old\" paired with "C:\New" turns "C:\Old\conf\vdb.xml" into
          // "C:\New\conf\vdb.xml". The key's trailing separator was trimmed, so the remainder
          // keeps its leading one.
          string rebasedPath = pair.Value.TrimEnd(new char[]
          {
            '\\',
            '/'
          }) + path.Substring(root.Length);
          // With a probe file the folder must contain it; a path already ending in that file name
          // is checked as it is.
          if (!LegacyDataMigration.PathExists(LegacyDataMigration.ProbePath(rebasedPath, probeFile)))
            return null;
          return rebasedPath;
        }
      }
      return null;
    }

    private static string ProbePath(string path, string probeFile)
    {
      if (probeFile == null || path.EndsWith(probeFile, StringComparison.OrdinalIgnoreCase))
        return path;
      return Path.Combine(path, probeFile);
    }

    private static bool PathExists(string path)
    {
      return File.Exists(path) || Directory.Exists(path);
    }

    /// <summary>
    /// Overload without progress reporting; a missing source counts as success.
    /// </summary>
    public static bool CopyDirectory(string source, string destination)
    {
      return LegacyDataMigration.CopyDirectory(source, destination, null);
    }

    private static bool CopyDirectory(string source, string destination, LegacyDataMigration.CopyProgress progress)
    {
      if (!Directory.Exists(source))
        return true;
      return LegacyDataMigration.CopyTree(source, destination, progress, true);
    }

    /// <summary>
    /// Exclusions apply only to folders directly under a copy root.
    /// </summary>
    private static bool IsExcludedFolder(string directory, bool parentIsRoot)
    {
      if (!parentIsRoot)
        return false;
      string name = Path.GetFileName(directory);
      return Array.Exists(LegacyDataMigration.ExcludedRootFolders, delegate(string excluded)
      {
        return string.Equals(name, excluded, StringComparison.OrdinalIgnoreCase);
      });
    }

    /// <summary>
    /// Walks the tree like CopyTree without copying: it skips reparse points and excluded root
    /// folders, and adds the size of each file not yet at its destination. Any error silently ends
    /// counting of that folder, which only lowers the totals.
    /// </summary>
    private static void CountTree(string source, string destination, LegacyDataMigration.CopyProgress progress, bool isRoot = true)
    {
      try
      {
        foreach (string file in Directory.GetFiles(source))
        {
          if (!LegacyDataMigration.IsReparsePoint(file) && !File.Exists(Path.Combine(destination, Path.GetFileName(file))))
            progress.AddPending(new FileInfo(file).Length);
        }
        foreach (string directory in Directory.GetDirectories(source))
        {
          if (!LegacyDataMigration.IsReparsePoint(directory) && !LegacyDataMigration.IsExcludedFolder(directory, isRoot))
            LegacyDataMigration.CountTree(directory, Path.Combine(destination, Path.GetFileName(directory)), progress, false);
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Creates the destination folder, copies each file missing there, then recurses into
    /// subfolders. Failures clear the result but the walk continues with the next file or folder,
    /// and reparse points are never followed.
    /// </summary>
    private static bool CopyTree(string source, string destination, LegacyDataMigration.CopyProgress progress, bool isRoot = false)
    {
      bool success = true;
      try
      {
        Directory.CreateDirectory(destination);
        foreach (string file in Directory.GetFiles(source))
        {
          if (!LegacyDataMigration.IsReparsePoint(file))
          {
            string path = Path.Combine(destination, Path.GetFileName(file));
            if (!File.Exists(path))
            {
              // Copying to a temporary name and then renaming means an interrupted copy never
              // leaves a partial file under the final name. Otherwise the File.Exists check above
              // would treat that partial file as already migrated.
              string tempPath = path + ".migrating.tmp";
              try
              {
                if (progress != null)
                  progress.Report();
                // A temporary file left by an earlier run may be read-only; clearing that flag
                // lets File.Copy overwrite it.
                if (File.Exists(tempPath))
                  File.SetAttributes(tempPath, File.GetAttributes(tempPath) & ~FileAttributes.ReadOnly);
                File.Copy(file, tempPath, true);
                File.Move(tempPath, path);
                if (progress != null)
                  progress.FileDone(new FileInfo(path).Length);
              }
              catch (Exception)
              {
                success = false;
                // Removes the temporary file so a failed copy leaves nothing behind; errors here
                // are ignored.
                try
                {
                  File.Delete(tempPath);
                }
                catch
                {
                }
              }
            }
          }
        }
        foreach (string directory in Directory.GetDirectories(source))
        {
          if (!LegacyDataMigration.IsExcludedFolder(directory, isRoot) && !LegacyDataMigration.IsReparsePoint(directory))
            success &= LegacyDataMigration.CopyTree(directory, Path.Combine(destination, Path.GetFileName(directory)), progress, false);
        }
      }
      catch (Exception)
      {
        success = false;
      }
      return success;
    }

    private static bool IsReparsePoint(string path)
    {
      return (File.GetAttributes(path) & FileAttributes.ReparsePoint) != (FileAttributes)0;
    }

    /// <summary>
    /// Tracks counted and copied files and bytes, and sends formatted status lines to the callback
    /// at most once every 100 ms unless forced. A null callback disables all reporting.
    /// </summary>
    private sealed class CopyProgress
    {
      private const int MinReportIntervalMs = 100;

      private readonly Action<string> m_report;

      private long m_totalFiles;

      private long m_totalBytes;

      private long m_doneFiles;

      private long m_doneBytes;

      private readonly System.Diagnostics.Stopwatch m_sinceReport = new System.Diagnostics.Stopwatch();

      public CopyProgress(Action<string> report)
      {
        m_report = report;
      }

      public long TotalFiles
      {
        get
        {
          return m_totalFiles;
        }
      }

      public void AddPending(long bytes)
      {
        m_totalFiles++;
        m_totalBytes += bytes;
        // Reports only on every 100th counted file, and Send's throttle may still drop that
        // message.
        if (m_totalFiles % 100L == 0L)
          Send(string.Format(LegacyDataMigration.tr("Preparing migration of legacy data: {0} files found"), m_totalFiles.ToString("N0")), false);
      }

      public void Report()
      {
        Send(string.Format(LegacyDataMigration.tr("Migrating legacy data: {0} of {1} files ({2} of {3})"), m_doneFiles.ToString("N0"), m_totalFiles.ToString("N0"), FormatBytes(m_doneBytes), FormatBytes(m_totalBytes)), false);
      }

      public void FileDone(long bytes)
      {
        m_doneFiles++;
        m_doneBytes += bytes;
      }

      public void Send(string message, bool force)
      {
        if (m_report == null)
          return;
        // The stopwatch is not running before the first message, so the first message always goes
        // out.
        if (!force && m_sinceReport.IsRunning && m_sinceReport.ElapsedMilliseconds < 100L)
          return;
        m_sinceReport.Restart();
        // A throwing callback is ignored so it cannot abort the copy.
        try
        {
          m_report(message);
        }
        catch (Exception)
        {
        }
      }

      /// <summary>
      /// Divides by 1024 until the value is below 1024 or the unit is TB. Example: 1536 gives "1.5
      /// KB", while 500 gives "500 B" with no decimal.
      /// </summary>
      private static string FormatBytes(long bytes)
      {
        string[] units = new string[]
        {
          "B",
          "KB",
          "MB",
          "GB",
          "TB"
        };
        double size = bytes;
        int unit = 0;
        while (size >= 1024.0 && unit < units.Length - 1)
        {
          size /= 1024.0;
          unit++;
        }
        if (unit != 0)
          return size.ToString("0.0") + " " + units[unit];
        return size.ToString("0") + " " + units[unit];
      }
    }
  }
}
