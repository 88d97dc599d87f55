/*
 * Loads a compiled hook library
 * (a ConfigXmlLib class built from the layout scripts, or a precompiled one) by reflection and
 * reports each step of building and loading to StatusChanged (the library builder dialog's
 * CreateLoadLibStatus has this shape).
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlLibLoader
    {
        public enum CreateLoadLibSenderEn
        {
            SrcBuilder,
            Compiler,
            ConfigXmlLibLoader,
            ConfigXmlCollection
        }

        public enum CreateLoadLibStatusEn
        {
            Start,
            Done
        }

        public delegate void CreateLoadLibStatusDelegate(ConfigXmlLibBuildLoadContainer container,
            CreateLoadLibSenderEn sender, CreateLoadLibStatusEn status, bool error, string msg);

        public static CreateLoadLibStatusDelegate StatusChanged;

        public static void Report(ConfigXmlLibBuildLoadContainer container, CreateLoadLibSenderEn sender,
            CreateLoadLibStatusEn status, bool error, string msg = "")
        {
            StatusChanged?.Invoke(container, sender, status, error, msg);
        }

        /// <summary>
        /// Loads the library file and creates its IConfigXmlLib class. The file is read into memory,
        /// so a library rebuilt at the same path loads anew and the file stays free.
        /// </summary>
        public static IConfigXmlLib Load(string libPathFileName)
        {
            Assembly assembly = Assembly.Load(File.ReadAllBytes(libPathFileName));
            Type type = assembly.GetTypes().FirstOrDefault(t => typeof(IConfigXmlLib).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null)
            {
                throw new InvalidOperationException("No IConfigXmlLib class in " + libPathFileName);
            }
            return (IConfigXmlLib)Activator.CreateInstance(type);
        }

        public static bool Load(ConfigXmlLibBuildLoadContainer container)
        {
            Report(container, CreateLoadLibSenderEn.ConfigXmlLibLoader, CreateLoadLibStatusEn.Done, false, "Load " + container.ConfigXmlLibPathFileName);
            try
            {
                container.ConfigXmlLib = Load(container.ConfigXmlLibPathFileName);
                Report(container, CreateLoadLibSenderEn.ConfigXmlLibLoader, CreateLoadLibStatusEn.Done, false);
                return true;
            }
            catch (Exception ex)
            {
                Report(container, CreateLoadLibSenderEn.ConfigXmlLibLoader, CreateLoadLibStatusEn.Done, true, ex.Message);
                return false;
            }
        }
    }
}
