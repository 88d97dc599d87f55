/*
 * Holds the two layout
 * collections of the program (device pages, preferences) and loads them with their hook library:
 * the library beside the layouts is loaded when it is there; it is built first when it is missing
 * or a reload is forced.
 */
using System;
using System.IO;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlCollections
{
    public class ConfigXmlCollectionFactory
    {
        public static ConfigXmlCollectionFactory Instance { get; } = new ConfigXmlCollectionFactory();

        public static ConfigXmlCollection ConfigXmlCollection { get; private set; }
        public static ConfigXmlCollection ConfigXmlCollectionPreferences { get; private set; }

        private readonly object m_lock = new object();

        public void Load(CollectionType collectionType, bool force, Action<ConfigXml> configCreated)
        {
            ConfigXmlCollection collection;
            lock (m_lock)
            {
                collection = collectionType == CollectionType.Devices ? ConfigXmlCollection : ConfigXmlCollectionPreferences;
                if (collection == null || force)
                {
                    collection = Load(collectionType, ConfigXmlCollection.GetConfigXmlPath(collectionType), force);
                    if (collectionType == CollectionType.Devices)
                    {
                        ConfigXmlCollection = collection;
                    }
                    else
                    {
                        ConfigXmlCollectionPreferences = collection;
                    }
                }
            }
            configCreated?.Invoke(collection.ConfigXml);
        }

        /// <summary>Reads the layouts in configXmlPath and builds (if needed) and loads their library.</summary>
        public static ConfigXmlCollection Load(CollectionType collectionType, string configXmlPath, bool force)
        {
            var collection = new ConfigXmlCollection(collectionType, configXmlPath);
            collection.Load();
            var container = collection.LibBuildLoadContainer;
            if (collection.CsSrc.Count == 0)
            {
                return collection;
            }
            if (force || !File.Exists(container.ConfigXmlLibPathFileName))
            {
                if (!collection.BuildLib(configXmlPath, typeof(ConfigXmlCollectionFactory).Assembly.Location))
                {
                    return collection;
                }
            }
            ConfigXmlLibLoader.Load(container);
            return collection;
        }
    }
}
