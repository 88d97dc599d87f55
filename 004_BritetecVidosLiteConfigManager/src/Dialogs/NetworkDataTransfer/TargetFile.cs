/*
 * Describes a file to upload or download by folder and file name. It also holds an optional size
 * in bytes, an offset in KB (-1 when not given) and, for firmware, a version and platform. The
 * path-based constructors use PathFileTools to split one full path into the two parts the first
 * constructor takes.
 */
using System;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs.NetworkDataTransfer;

public class TargetFile
{
    #region Properties
    public string FullPath
    {
        get
        {
            string folder = FolderPath;
            // A bare drive such as "C:" gets a trailing backslash. Folder "C:" and file "fw.bin"
            // then give "C:\fw.bin" instead of the drive-relative "C:fw.bin" that Path.Combine
            // would return.
            if (folder.Length == 2 && folder[1] == ':')
            {
                folder = folder + "\\";
            }
            return System.IO.Path.Combine(folder, FileName);
        }
    }
    /// <summary>
    /// In Bytes
    /// </summary>
    public long Size { get; private set; }
    public FirmwarePlatform Platform { get; private set; }
    public string FileName { get; private set; } = "";
    public string FolderPath { get; private set; } = "";
    /// <summary>
    /// In KB
    /// </summary>
    public int Offset { get; private set; } = -1;
    public Version FileVersion { get; private set; } = new Version(0, 0, 0, 0);
    #endregion

    #region Constructors
    public TargetFile(string fileName, string folderPath, int offset = -1, long size = 0)
    {
        FileName = fileName;
        FolderPath = folderPath;
        Offset = offset;
        Size = size;
    }

    public TargetFile(string filePath, int offset = -1, long size = 0)
        : this(PathFileTools.GetFileName(filePath, true), PathFileTools.GetPath(filePath, true, true), offset, size)
    {
    }

    public TargetFile(string filePath, Version fileVersion, FirmwarePlatform platform, int offset = -1, long size = 0)
        : this(PathFileTools.GetFileName(filePath, true), PathFileTools.GetPath(filePath, true, true), offset, size)
    {
        this.FileVersion = fileVersion;
        this.Platform = platform;
    }
    #endregion
}
