/*
 * Before pages are rebuilt, makes
 * sure the values their show/hide conditions need are there. The conditions read the devices'
 * values already held (DynLayoutTools placeholders), so nothing is missing to load here: it says
 * so (true) and the caller goes on at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class PreLoader
    {
        /// <summary>True when all values are there and continueWith is not called; false when it will be called later.</summary>
        public bool LoadMissingValues(IIoTarget targets, IResourceView resourceView, IEnumerable<ConfigXmlPage> pages,
            Action continueWith, ISynchronizeInvoke sync, int timeout)
        {
            return true;
        }
    }
}
