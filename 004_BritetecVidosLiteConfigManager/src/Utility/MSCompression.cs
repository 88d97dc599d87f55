/*
 * Wraps System.IO.Compression in two ways. It zips a whole folder tree into a file, or unzips a
 * file into a folder, and reports failures as an exception or false. It also GZip-compresses
 * or decompresses byte arrays in memory and turns any failure into a CompressionException. Zip
 * relies on GenerateFileList to gather every file under the input folder before any entry is
 * written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    class MSCompression
    {
        static int BUFFER_SIZE = 65536;

        public static void Zip(string inputFolderPath, string outputPathAndFile, bool rootFolder = true)
        {
            List<string> files = GenerateFileList(inputFolderPath);
            // The offset skips the parent path and its separator, so entry names keep the folder's
            // own name. For example, files under C:\t\logs\a\x.log become "logs\a\x.log".
            int start = Directory.GetParent(inputFolderPath).ToString().Length;
            start++;

            try
            {
                // FileMode.Create replaces any existing file at the output path.
                using (var destinationStream = new FileStream(outputPathAndFile, FileMode.Create))
                {
                    using (var ziparchive = new ZipArchive(destinationStream, ZipArchiveMode.Update))
                    {
                        foreach (string filePath in files)
                        {
                            // When rootFolder is false, the full source path is used as the entry
                            // name.
                            if (rootFolder)
                                ziparchive.CreateEntryFromFile(filePath, filePath.Substring(start));
                            else
                                ziparchive.CreateEntryFromFile(filePath, filePath);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // Errors are written to standard error and then passed on to the caller.
                Console.Error.WriteLine("MSCompression.ZipFiles: " + Ex);
                throw;
            }
        }

        public static bool UnZip(string outputFolderPath, string inputPathAndFile)
        {
            try
            {
                // Any exception, such as a file that is not a ZIP or an entry that already exists
                // in the target, turns into a false return.
                ZipFile.ExtractToDirectory(inputPathAndFile, outputFolderPath);
            }
            catch (Exception Ex)
            {
                Console.Error.WriteLine("MSCompression.UnZip: " + Ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Compression
        /// </summary>
        /// <param name="data">byte[]</param>
        /// <returns>byte[]</returns>
        public static byte[] Compress(byte[] data)
        {
            // A null input returns null, but an empty array is still compressed into a valid GZip
            // stream.
            if (data == null)
                return null;

            byte[] compressedData = null;
            try
            {
                using (MemoryStream output = new MemoryStream())
                {
                    // The buffered GZip stream has to be disposed before output.ToArray, because
                    // disposing it writes the last block and the GZip footer. Reading earlier
                    // would give truncated data.
                    using (System.IO.Stream stream = new BufferedStream(new GZipStream(output, CompressionMode.Compress), BUFFER_SIZE))
                    {
                        stream.Write(data, 0, data.Length);
                    }
                    compressedData = output.ToArray();
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("MSCompression.Compress: " + exc);
                throw new CompressionException("MSCompression.Compress: " + exc);
            }

            return compressedData;
        }

        /// <summary>
        /// Decompression
        /// </summary>
        /// <param name="data">byte[]</param>
        /// <returns>byte[]</returns>
        public static byte[] Decompress(byte[] data)
        {
            // Null or empty input returns null instead of throwing.
            if ((data == null) || (data.Length == 0))
                return null;

            byte[] uncompressedData = null;
            try
            {
                using (MemoryStream input = new MemoryStream(data))
                {
                    using (var gzs = new GZipStream(input, CompressionMode.Decompress))
                    {
                        MemoryStream output = new MemoryStream();
                        gzs.CopyTo(output);
                        uncompressedData = output.ToArray();
                    }
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine("MSCompression.Decompress: " + exc);
                // The original exception's text becomes part of the message of the
                // CompressionException that is thrown.
                throw new CompressionException("MSCompression.Decompress: " + exc);
            }
            return uncompressedData;
        }



        /// <summary>
        /// Generates a list of all files in all subdirectories of the specified directory.
        /// </summary>
        /// <param name="Dir">The specified directory</param>
        /// <returns>A list containing all filenames (with path from Dir) of all files, the specified directory including all its subdirectories.</returns>
        private static List<string> GenerateFileList(string Dir)
        {
            // Walks the tree depth first. Each folder's own files come before the files of its
            // subfolders, and all paths carry the given directory as their prefix.
            List<string> fileList = new List<string>();

            foreach (string file in Directory.GetFiles(Dir))
            {
                fileList.Add(file);
            }

            foreach (string dirName in Directory.GetDirectories(Dir))
            {
                foreach (var t in GenerateFileList(dirName))
                {
                    fileList.Add(t);
                }
            }

            return fileList;
        }
    }

    /// <summary>
    /// Thrown by Compress and Decompress when any error happens inside them.
    /// </summary>
    public class CompressionException : ApplicationException
    {
        public CompressionException()
            : base()
        {
        }

        public CompressionException(string message)
            : base(message)
        {
        }

        public CompressionException(string message, System.Exception inner)
            : base(message, inner)
        {
        }
    }
}
