/*
 * File and folder helpers of the
 * program. Each returns false on failure instead of throwing; where a caller passes
 * showError = true the failure is also shown in a message box. The program calls the same
 * helpers under two names, FileTools and PathFileTools (the global alias below).
 */
global using PathFileTools = Britetec.VidosLite.ConfigManager.Utility.FileTools;

using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Dialogs;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>What FileTools.Read gives: the file's text, or the reason it could not be read.</summary>
    public class ReadResult
    {
        public string ContentString = string.Empty;
        public string Error = string.Empty;
    }

    public static class FileTools
    {
        private static bool Fail(string what, string path, Exception ex, bool showError)
        {
            if (showError)
                TopMostMessageBox.Show(what + " \"" + path + "\"\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        /// <summary>Creates the folder (and its parents) unless it exists.</summary>
        public static bool CreateDirectory(string path, bool showError = false)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error creating directory", path, ex, showError);
            }
        }

        /// <summary>Deletes the folder with all its content; a missing folder counts as deleted.</summary>
        public static bool DeleteDirectory(string path, bool showError)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error deleting directory", path, ex, showError);
            }
        }

        /// <summary>Deletes everything inside the folder and keeps the folder.</summary>
        public static bool ClearDirectory(string path, bool showError)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(path);
                if (!dir.Exists)
                    return true;
                foreach (FileInfo f in dir.GetFiles())
                    f.Delete();
                foreach (DirectoryInfo d in dir.GetDirectories())
                    d.Delete(true);
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error clearing directory", path, ex, showError);
            }
        }

        public static bool DeleteFile(string path, bool showError)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error deleting file", path, ex, showError);
            }
        }

        public static bool CopyFile(string source, string destination, bool showError)
        {
            try
            {
                File.Copy(source, destination, true);
                return true;
            }
            catch (Exception ex)
            {
                return Fail("Error copying file", source, ex, showError);
            }
        }

        /// <summary>
        /// Folder part of a file path ('\' and '/' both separate), empty when there is none. With
        /// endSeparator it ends in a separator, with fullPath it is made absolute.
        /// </summary>
        public static string GetPath(string path, bool endSeparator, bool fullPath)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            int idx = path.LastIndexOfAny(new[] { '\\', '/' });
            if (idx < 0)
                return string.Empty;
            string dir = path.Substring(0, idx);
            if (fullPath && dir.Length > 0)
                dir = Path.GetFullPath(dir);
            if (endSeparator)
                dir += Path.DirectorySeparatorChar;
            return dir;
        }

        /// <summary>File name part of a path ('\' and '/' both separate), with or without extension.</summary>
        public static string GetFileName(string path, bool withExtension)
        {
            if (string.IsNullOrEmpty(path))
                return string.Empty;
            string name = path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            if (!withExtension)
            {
                int dot = name.LastIndexOf('.');
                if (dot > 0)
                    name = name.Substring(0, dot);
            }
            return name;
        }

        /// <summary>Writes text (UTF-8) to the file, creating its folder; error holds the reason on failure.</summary>
        public static bool WriteFile(string path, string text, out string error)
        {
            error = string.Empty;
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir))
                    Directory.CreateDirectory(dir);
                File.WriteAllText(path, text ?? string.Empty, new UTF8Encoding(false));
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>Reads the whole file as text.</summary>
        public static ReadResult Read(string path)
        {
            ReadResult result = new ReadResult();
            try
            {
                result.ContentString = File.ReadAllText(path);
            }
            catch (Exception ex)
            {
                result.Error = ex.Message;
            }
            return result;
        }

        /// <summary>name with every character a file name may not hold replaced by '_'.</summary>
        public static string ReplaceInvalidFileNameChars(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }

        /// <summary>name with each character a file name may not hold (and '%') written as %XX, so DecodeIllegalChars gives it back.</summary>
        public static string EncodeIllegalChars(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name ?? string.Empty)
            {
                if (c == '%' || Array.IndexOf(Path.GetInvalidFileNameChars(), c) >= 0 || c == '\\' || c == '/' || c == ':')
                    sb.Append('%').Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        public static string DecodeIllegalChars(string name)
        {
            return Uri.UnescapeDataString(name ?? string.Empty);
        }

        /// <summary>Asks for a file to open; null when the user cancels.</summary>
        public static string ShowOpenFileDialog(IWin32Window owner, string title, string filter, string fileName = null, string initialDirectory = null)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Title = title, Filter = filter, FileName = fileName ?? string.Empty, InitialDirectory = initialDirectory ?? string.Empty })
                return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
        }

        /// <summary>As above; a chosen file longer than maxFileSize bytes (-1: any size) is refused with a message (null).</summary>
        public static string ShowOpenFileDialog(IWin32Window owner, string title, string filter, string fileName, int maxFileSize)
        {
            string path = ShowOpenFileDialog(owner, title, filter, fileName);
            if (path == null || maxFileSize < 0 || new FileInfo(path).Length <= maxFileSize)
                return path;
            TopMostMessageBox.Show("The file \"" + path + "\" is larger than " + maxFileSize + " bytes.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }

        /// <summary>Asks where to save a file; null when the user cancels.</summary>
        public static string ShowSaveFileDialog(IWin32Window owner, string title, string fileName, string filter)
        {
            using (SaveFileDialog dlg = new SaveFileDialog { Title = title, Filter = filter, FileName = fileName ?? string.Empty })
                return dlg.ShowDialog(owner) == DialogResult.OK ? dlg.FileName : null;
        }
    }
}
