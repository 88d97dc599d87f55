using System;
using System.IO;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Xml;
using System.Management;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager;
using System.Linq;
namespace Britetec.SystemData
{
    internal class Reader
    {
        /// <summary>
        /// Filestream of system file with binary data
        /// </summary>
        BinaryReader StreamReader;

        XmlDocument Documnet = null;
        string m_path;
        bool m_storePassword;

        public Reader(XmlDocument document, string path, BinaryReader sr, bool storePassword)
        {
            m_path = path;
            StreamReader = sr;

            m_storePassword = storePassword;

            Documnet = document;
        }

        /// <summary>
        /// Force garbage collector
        /// </summary>
        private static void GcCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Function reads XML document from system file. Using the password if file is encrypted.
        /// </summary>
        /// <param name="password">Password to open file</param>
        /// <returns>True if the load has succeeded else false.</returns>
        public bool ReadXml(SecureString password)
        {
            {
                // check is document encrypted or not				
                if (StreamReader.BaseStream == null)
                {
                    StreamReader = new BinaryReader(System.IO.File.Open(m_path, System.IO.FileMode.Open));
                    StreamReader.BaseStream.Seek(8, SeekOrigin.Begin); //start from unenc part.
                }

                byte[] key = SystemDataFileClient.GetKey(password);

                try
                {
                    if (StreamReader.BaseStream.Position == 0)
                    {
                        StreamReader.BaseStream.Seek(8, SeekOrigin.Begin);
                    }

                    byte[] iv = StreamReader.ReadBytes(16);

                    using (AesManaged aes = new AesManaged())
                    {
                        using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(StreamReader.BaseStream, decryptor, CryptoStreamMode.Read))
                            {
                                TextReader streamReader = new StreamReader(cryptoStream, Encoding.UTF8);
                                XmlReader reader = System.Xml.XmlReader.Create(streamReader);
                                Documnet.Load(reader);
                            }
                        }
                    } 
                    
                }
                catch (CryptographicException)
                {
                    StreamReader.Close();
                    return false;
                }
                finally
                {
                    Array.Clear(key, 0, key.Length);
                    GcCollect();
                }

                StreamReader.Close();
            }


            if (Documnet.ChildNodes.Count > 0) // => something loaded
            {
                // load — do whatever required
                if (m_storePassword && password.Length > 0) // if the password is already given to us then let's store it temporarily
                {
                    SystemDataFileClient.Password = password;
                }

                return true;
            }

            return false;
        }
    }
}
