/*
 * Holds one 512-byte TAR header and the entry data that follows it in an archive buffer.
 * CreateFromData must run before any getter: it copies the header, reads the size field, and
 * copies that many following bytes into a new data array. The getters read fixed fields of the
 * classic tar header layout: name at 0 (100 bytes), mode, owner and group IDs, size at 124 and
 * modification time at 136 (12-byte octal), checksum, type flag at 156 and link name at 157.
 */
using System;


using Mivotra.Config.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    /// <summary>
    /// Tar.Unpack reuses one instance for every entry, calling CreateFromData before each set of
    /// getter calls.
    /// </summary>
    public class TarHeader
    {

        //Konstante für die Größe des Headers
        public static int TAR_HEADER_SIZE = 512;

        //Rohdaten des Headers
        private byte[] m_headerData;

        //Kopierte Daten zum Header
        private byte[] m_fileData;

        //Konstruktor
        public TarHeader()
        {
            //Erstellung eine Instanz (Byte[]-Array) für den Header der Länge
            //TAR_HEADER_SIZE
            m_headerData = new byte[TAR_HEADER_SIZE];
        }

        /// <summary>
        /// Erstellung des Headers aus den Rohdaten und den zugehörigen Daten im Byte-
        /// Array
        /// </summary>
        /// <param name="data">Header-Daten</param>
        /// <param name="offset">Position der Header-Daten (Array-Index)</param>
        public bool CreateFromData(byte[] data, int offset)
        {

            //Daten abfragen die der Gesamtgröße des Headers vom aktuellen Offset entspricht

            if (data == null || data.Length < offset + TAR_HEADER_SIZE || data[offset] == 0)
            {

                // Reached when data is null, fewer than 512 bytes remain at offset, or the name
                // byte is zero as in the zero-filled end blocks; Tar.Unpack reads this as the end
                // of the archive.
                CmLog.Log(LoggingType.Error, "No valid data available to create a TAR header - assuming end of file!");
                return false;

            }

            //Kopie der Headerdaten TAR_HEADER_SIZE-Konstante 
            ConvertArray.Copy(ref m_headerData, 0, TAR_HEADER_SIZE, data, offset);

            //Array mit dem Header der Dateigröße synchron machen
            m_fileData = new byte[this.getFileSize()];

            //Kopieren der Daten vom Offset um Header-Daten an den Index 0 des Arrays           
            ConvertArray.Copy(ref m_fileData, 0, this.getFileSize(), data, (offset + TAR_HEADER_SIZE));

            // m_fileData is a new array on each call, so an array returned earlier by getFileData
            // keeps its contents when the next header is read.
            return true;
        }

        /// <summary>
        /// String aus den Headerdaten holen, offset = Beginn, size = Gesamtlänge
        /// </summary>
        /// <param name="offset">Offset in Bytes</param>
        /// <param name="size">Größe im Byte</param>
        private string getFieldString(int offset, int size)
        {

            //Länge des Strings = Größe - 1, Da intern das Ende \0 abgeschnitten wird
           return ConvertArray.ToString(m_headerData, offset, size - 1);

        }

        /// <summary>
        /// Methode zum Holen der Header-Werte als Integer-zahl
        /// </summary>
        private int getFieldValue(int offset, int size)
        {

            // The text comes from getFieldString, which reads size - 1 bytes and so leaves out
            // each field's last byte; it is parsed as base-8, and any failure yields 0.
            int ret = 0;

            //Mit getFieldString den Bereichs als String auslesen und dann in
            //den Bereich in eine Integer-Zahl umwandeln
            try
            {

                ret = Convert.ToInt32(this.getFieldString(offset, size), 8);

            }
            catch
            {

                return 0;
            }

            return ret;
        }



        /// <summary>
        /// getFileName-Methode holt den Wert des getFieldString-Methode mit den 
        /// übergebenen Parametern
        /// </summary>
        public string getFileName()
        {

            // The 100-byte name field is read as 99 characters and may include folders, which
            // Tar.Unpack joins to its destination path.
            return this.getFieldString(0, 100); 
        }

        public int getFileMode()
        {

            return this.getFieldValue(100, 8);
        }

        public int getOwnerID()
        {
            return this.getFieldValue(108, 8);
        }

        public int getGroupID()
        {
            return this.getFieldValue(116, 8);
        }

        /// <summary>
        /// Integer-Wert für den Wert der Datengröße des Headers
        /// </summary>
        public int getFileSize()
        {

            int size = 0;

            //Konvertierung mit TryCatch sicherstellen, dass es keine
            //Fehlfunktionen gibt
            try
            {

                // Base 8, e.g. 11 characters "00000001750" give 1000; any parse exception returns
                // 0, which Tar.Unpack treats as a header with no data.
                size = Convert.ToInt32(this.getFieldString(124, 12), 8);


            }
            catch
            {

                return 0;
            }

            return size;
        }

        public int getLastModify()
        {

            int time = 0;


            try
            {

                // Parsed as octal like the size, with 0 on any parse exception.
                time = Convert.ToInt32(this.getFieldString(136, 12), 8);
            }
            catch
            {

                return 0;
            }

            return time;
        }

        public int getCheksum()
        {

            return this.getFieldValue(148, 8);
        }

        public int getLinkIndicator()
        {
            return this.getFieldValue(156, 2);
        }

        public string getLinkName()
        {
            return this.getFieldString(157, 100);
        }

        public byte[] getFileData()
        {
            // Null before the first successful CreateFromData.
            return m_fileData;
        }

    }
}
