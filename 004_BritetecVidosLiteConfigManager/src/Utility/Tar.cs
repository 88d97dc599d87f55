/*
 * Unpacks a TAR archive held in memory into a destination folder by walking its 512-byte headers
 * with one reused TarHeader. Each entry with data is written beneath the folder after its
 * subfolders are created. After the first written entry, an index.html that refreshes to "dbg" is
 * created if none exists. Entries that resolve outside the folder are logged and skipped. False is
 * returned only for missing, too short or zero-led input; otherwise the walk ends at the first
 * header CreateFromData rejects and true is returned.
 */
using System;
using System.IO;


using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;


namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class Tar
    {

        /// <summary>
        /// Tar-Archiv entpacken
        /// </summary>
        /// <param name="data">Daten des TAR-Files</param>
        /// <param name="destPath">Zielverzeichnis</param>
        public static bool Unpack(byte[] data, string destPath )
        {

            // A zero first byte is how an empty archive or an all-zero end block begins.
            if (data == null || data.Length < TarHeader.TAR_HEADER_SIZE || data[0] == 0)
            {

                CmLog.Log(LoggingType.Error, "No valid data available to extract a TAR archive!");
                return false;

            }


            // Always a multiple of 512, since every step adds whole blocks.
            int offset = 0;
            //Header-Objekt anlegen
            var header = new TarHeader();

            //Alle Header im TAR-Archiv nur einfach durchlaufen
            while (header.CreateFromData(data, offset) == true)
            {

                //FileSize abfragen
                int fileSize = 0;
                string fileName = null;
                // A size of 0, which getFileSize also returns when the field cannot be parsed,
                // advances by the header alone; otherwise the offset skips header and data rounded
                // up to whole 512-byte blocks, e.g. 1000 bytes gives 512 + 1000 + 24 = 1536 and
                // 1024 gives 512 + 1024 + 0.
                fileSize = header.getFileSize();

                fileName = header.getFileName();

                //Falls keine Datengröße zum Header vorhanden ist (Leerer Header am Tar-
                //Ende, beim Index addieren)
                if (fileSize == 0)
                {

                    offset += TarHeader.TAR_HEADER_SIZE;

                }
                else
                {

                    //Dateigröße in Bytes + Dateiheader + Restdaten des Bockes mit
                    //Länger als der Header und Minus Rest der Division der Datengröße
                    //und der Blockgröße
                    offset += TarHeader.TAR_HEADER_SIZE + fileSize + (TarHeader.TAR_HEADER_SIZE - fileSize % TarHeader.TAR_HEADER_SIZE) % TarHeader.TAR_HEADER_SIZE;

                }

                //Dateien extrahieren

                if(fileSize != 0)
                {

                    // The offset has already moved past this entry, so skipping it with continue
                    // still advances the loop.
                    if (!IsInsideFolder(destPath, fileName))
                    {
                        CmLog.Log(LoggingType.Error, "TAR entry lies outside the destination folder and is skipped: " + fileName);
                        continue;
                    }

                    //Nun nach dem Befehl PathFileTools.GetPath alle Pfadteile der Datei (Pfad nach
                    //dem FileName im Header) ausschneiden und abfragen ob Länge größer 0 ist

                    var filePath = PathFileTools.GetPath(fileName, false , false);

                    // When GetPath yields a non-empty value, the entry is written only if
                    // CreateDirectory for that subpath returns true; otherwise it is skipped
                    // without a log entry.
                    if( filePath.Length <= 0 || PathFileTools.CreateDirectory(Path.Combine(destPath, filePath), true))
                    {
                        using (FileStream file = File.Create(Path.Combine(destPath, fileName)))
                        {
                            //Byte-Daten aus dem ActTarHeader-Objekt holen und schreiben
                            var fileData = header.getFileData();

                            if (fileData != null)
                                file.Write(fileData, 0, fileData.Length);
                        }

                        //index.html ggfs. exporiteren
                        if (!File.Exists(Path.Combine(destPath, "index.html")))
                        {
                            // Written once per destination and never over an existing index.html.
                            using (StreamWriter indexFile = new StreamWriter(Path.Combine(destPath, "index.html")))
                            {

                                indexFile.Write(@"<meta http-equiv=""refresh"" content=""0; URL=dbg"">");
                            }
                        }
                    }
                }


            }

            return true;

        }

        /// <summary>
        /// GetFullPath resolves ".." segments before the prefix test, e.g. destPath C:\fw with
        /// "../x.bin" gives C:\x.bin, which fails; the trailing backslash keeps C:\fw2\a from
        /// passing as inside C:\fw.
        /// </summary>
        private static bool IsInsideFolder(string destPath, string relativePath)
        {
            var basePath = Path.GetFullPath(destPath + Path.DirectorySeparatorChar);
            var targetPath = Path.GetFullPath(Path.Combine(destPath, relativePath));
            return targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }



    }
}
