/*
 * Recursively copies a folder tree into a destination, overwriting same-named files and keeping
 * files that exist only in the destination.
 */
using System.IO;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal static class DirectoryHelper
{
    public static void CopyDirectory(string sourceDir, string destinationDir)
    {
        Directory.CreateDirectory(destinationDir);

        // A missing source folder makes GetFiles throw after the destination has already been
        // created.
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(file);
            var destFile = Path.Combine(destinationDir, fileName);
            File.Copy(file, destFile, overwrite: true);
        }

        foreach (var dir in Directory.GetDirectories(sourceDir))
        {
            var dirName = Path.GetFileName(dir);
            var destSubDir = Path.Combine(destinationDir, dirName);
            CopyDirectory(dir, destSubDir);
        }
    }
}
