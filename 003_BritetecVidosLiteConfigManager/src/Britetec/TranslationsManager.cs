/*
 * Translator keeps two static stores. The first is a nested Hashtable read from a .ts file, keyed
 * by context and then by source text. The second is a translation database read from
 * TrDatabase.xml, merged with a per-language TrDatabase_<lang>.xml and indexed by id, by context
 * and by parent id. Constructing an instance runs Init, which picks the language file, fills the
 * Hashtable and then calls LoadDatabase. Translate looks text up in the Hashtable, and every
 * lookup also goes through UpdateUsage. UpdateUsage finds or creates matching database elements,
 * moves them to the end of LastTranslated and raises LastTranslatedChanged.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Britetec.Util;

namespace Britetec
{
    /// <summary>
    /// All state is static, so each new instance reinitialises the tables shared by every caller,
    /// and the static Translate methods work only after at least one instance has run Init.
    /// </summary>
    public class Translator
{
    public enum State
    {
        outphased,
        obsolete,
        notranslate,
        duplicate
    }

    public enum Trans
    {
        Approved,
        Cache,
        NoTranslate,
        Manual,
        New
    }

    // element identifiers
    internal const string ID = "id";
    internal const string CID = "cid";
    internal const string CONTEXT = "context";
    internal const string ENTRY_STATE = "state";
    internal const string PARAM = "param";
    internal const string TRANSLATION_STATE = "trans";
    internal const string TRANSLATION = "translation";
    internal const string MESSAGE = "message";
    internal const string NAME = "name";
    internal const string LANG = "lang";

    // file config properties
    internal const string TR_DB = "TrDatabase";

    /// <summary>
    /// Set by Init. LoadDatabase lower-cases it to build the per-language database file name.
    /// </summary>
    private static string s_lang = "en"; //Default language to English
    /// <summary>
    /// Language of the .ts file that was actually found: the requested one, "en" after fallback, or
    /// empty when neither file exists.
    /// </summary>
    static string s_langFile = "en";
    static CultureInfo s_culture = CultureInfo.CurrentCulture;

    /// <summary>
    /// Maps a context name to a Hashtable of source text to translated text. While it is null,
    /// TryTranslate returns false.
    /// </summary>
    static Hashtable translator = null;

    /// <summary>
    /// Whether the Database file is loaded 
    /// </summary>
    public static bool IsDatabaseLoaded => (databaseDoc is not null && database is not null && database.Count > 0);

    /// <summary>
    /// Original Document of Translation File Database
    /// </summary>
    static XmlDocument databaseDoc = null;

    /// <summary>
    /// Document of Translation File that has the current language
    /// </summary>
    static XmlDocument translationDoc = null;

    /// <summary>
    /// Full path of the per-language database file that LoadDatabase last merged. It stays empty
    /// until a load succeeds.
    /// </summary>
    public static string TranslationDatabasePath = "";

    public static string Language
    {
        get { return s_lang; }
    }

    /// <summary>
    /// Maps a parent id (the id part before the first '.') to the cid values collected from every
    /// entry that shares that parent.
    /// </summary>
    static Dictionary<string, string[]> database;

    public static string LanguageFile
    {
        get { return s_langFile; }
    }

    /// <summary>
    /// The language comes from Ut.GetLanguage; the file name prefix is passed on to AssignFile.
    /// </summary>
    public Translator(string filename)
    {
        Init(filename, VidosLite.ConfigManager.Utility.Ut.GetLanguage());
    }

    public Translator(string filename, string _lang)
    {
        Init(filename, _lang);
    }

    /// <summary>
    /// Translates a text to another language depending on context.
    /// </summary>
    /// <returns></returns>
    public static string Translate(string context, string text)
    {
        // A null text gives an empty string. Any other text that has no translation is returned
        // unchanged.
        if (text == null)
            return string.Empty;

        string result = null;
        if (TryTranslate(context, text, out result))
            return result;

        return text;
    }

    /// <summary>
    /// The result is preset to the source text so callers get it back on failure. Each call with a
    /// loaded table and non-null arguments records usage, with an empty translation when none
    /// exists.
    /// </summary>
    private static bool TryTranslate(string context, string text, out string result)
    {
        result = text;
        if (translator == null || context == null || text == null)
            return false;

        // The context is unknown to the .ts table, so the usage is recorded with no translation.
        var t = translator[context] as Hashtable;
        if (t == null)
        {
            // add new translation
            UpdateUsage(context, text, string.Empty);

            // missing translations are saved here and asociated with specified entry ID
            return false;
        }

        // An empty translation counts as missing, just like an absent key.
        var tt = t[text] as string;
        if (string.IsNullOrEmpty(tt))
        {
            // add new translation
            UpdateUsage(context, text, string.Empty);

            return false;
        }

        result = tt;
        UpdateUsage(context, text, tt);

        return true;
    }


    /// <summary>
    /// The text comes first here, unlike the two-argument overload. The first context is tried,
    /// then the second, and a null context is skipped. When both are tried, usage is recorded for
    /// each of them.
    /// </summary>
    public static string Translate(string text, string context, string context2)
    {
        string result = null;
        if ((context != null) && (TryTranslate(context, text, out result)))
            return result;

        if ((context2 != null) && (TryTranslate(context2, text, out result)))
            return result;

        return text;
    }

    /// <summary>
    /// Builds filename + language + ".ts". For example, "Lang_" and "pt" give "Lang_pt.ts", and if
    /// that is missing the method falls back to "Lang_en.ts". It returns an empty string when
    /// neither exists.
    /// </summary>
    static string AssignFile(string filename, string _lang)
    {
        s_langFile = _lang;
        var cache = filename + _lang + ".ts";
        if (!File.Exists(cache))
        {
            Logger.Log("Translator", "File \"" + cache + "\" not found.");
            // We tried to read a file for specified language but could not find it.
            // Use English language instead (backup).

            cache = filename + "en.ts";
            s_langFile = "en";
            if (!File.Exists(cache))
            {
                // Even english is not there
                s_langFile = "";
                Logger.Log("Translator", "File \"" + cache + "\" not found.");
                return "";
            }
        }
        return cache;
    }

    /// <summary>
    /// An empty language is replaced by the current culture's two-letter code and leaves the
    /// cultures untouched. Any other value becomes the default culture for new threads, and an
    /// invalid name is only logged. The table is not cleared, so a later Init adds to what earlier
    /// files loaded. LoadDatabase runs without reload, so only the first successful database load
    /// takes effect.
    /// </summary>
    void Init(string filename, string _lang)
    {
        s_lang = _lang;
        if (translator == null)
            translator = new Hashtable();
        if (string.IsNullOrEmpty(s_lang))
        {
            s_lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
        }
        else
        {
            try
            {
                s_culture = new CultureInfo(s_lang);
                CultureInfo.DefaultThreadCurrentCulture = s_culture;
                CultureInfo.DefaultThreadCurrentUICulture = s_culture;
            }
            catch (Exception ex)
            {
                Logger.Log("Translator", "Error setting culture to " + s_lang + ": " + ex.Message);
            }
        }

        var cache = AssignFile(filename, s_lang);
        // With no file found, neither the table nor the database is loaded.
        if (cache.Length == 0)
            return;

        try
        {
            // An exception from parsing the file skips LoadDatabase and is logged.
            Init(cache);
            LoadDatabase();
        }
        catch (Exception e)
        {
            Logger.Log("Translator", "Init error: " + e.Message);
        }
    }

    /// <summary>
    /// Each child of the root is a context section. Its "name" child selects the context's inner
    /// table, creating it if needed, and its "message" children add pairs of first-child text to
    /// second-child text. When a source text already exists, the first translation loaded is kept.
    /// </summary>
    static void Init(string filename)
    {
        lock (translator)
        {
            using XmlTextReader xr = new XmlTextReader(filename);
            XmlDocument doc = new XmlDocument();
            doc.Load(xr);
            xr.Close();
            string entry = "";
            bool newEntry = true;
            
            foreach (XmlNode elem in doc.DocumentElement.ChildNodes)
            {
                Hashtable t = new Hashtable();
                foreach (XmlNode nd in elem.ChildNodes)
                {
                    try
                    {
                        // Reusing the existing inner table lets several sections with the same
                        // name merge into one context.
                        if (nd.Name == NAME)
                        {
                            newEntry = true;
                            entry = nd.InnerText;
                            if (translator.Contains(nd.InnerText))
                                t = translator[nd.InnerText] as Hashtable;
                            else
                                translator.Add(nd.InnerText, t);
                            continue;
                        }
                        if (nd.Name == MESSAGE)
                        {
                            newEntry = false;
                            // A message with fewer than two child nodes throws. The error is
                            // logged and the loop continues with the next node.
                            if (t.Contains(nd.ChildNodes[0].InnerText))
                                continue;
                            t.Add(nd.ChildNodes[0].InnerText, nd.ChildNodes[1].InnerText);
                            continue;
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Log("Translator", "Init error: " + e.Message);
                        // Once a message has been read, the log also shows the current context
                        // name so the broken node can be located.
                        if (newEntry)
                        {
                            Logger.Log("Translator", "Init error section: " + nd.OuterXml);
                        }
                        else
                        {
                            Logger.Log("Translator", "Init error section: <name>" + entry + "</name>" + nd.OuterXml);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops every loaded translation and reads only the given file. The language and the database
    /// are left as they are.
    /// </summary>
    public void SetFile(string file)
    {
        if (translator != null)
        {
            translator.Clear();
            translator = null;
        }
        translator = new Hashtable();
        try
        {
            Init(file);
        }
        catch (Exception e)
        {
            Logger.Log("Translator", "Init error: " + e.Message);
        }
    }

    public static event Action<XmlElement> LastTranslatedChanged;

    /// <summary>
    /// Maps a context attribute to the database elements carrying it. Elements that UpdateUsage
    /// creates at run time are added to these lists but are not appended to databaseDoc.
    /// </summary>
    private static Dictionary<string, List<XmlElement>> TrElementByContext = new();
    /// <summary>
    /// Id to database element. When several elements share an id, the first one loaded stays.
    /// </summary>
    public static Dictionary<string, XmlElement> TrElementByID = new();

    /// <summary>
    /// Elements in order of use, the most recently used last. Changes happen under a lock on the
    /// list itself.
    /// </summary>
    public static List<XmlElement> LastTranslated = new List<XmlElement>();

    /// <summary>
    /// Records the usage of a translation entry and creates a new entry for the context if none is known.
    /// </summary>
    /// <param name="context"></param>
    /// <param name="textToTranslate"></param>
    /// <param name="translated"></param>
    private static void UpdateUsage(string context, string textToTranslate, string translated)
    {
        // Without a loaded database nothing is recorded.
        if (databaseDoc == null)
        {
            return;
        }

        // Off the UI thread, the call is re-queued through BeginInvoke and returns at once, so the
        // recording happens later and the caller does not wait for it.
        var synchronizingObject = Britetec.VidosLite.ConfigManager.Resources.Devices.DeviceManager.SynchronizingObject;
        if (synchronizingObject != null && synchronizingObject.InvokeRequired)
        {
            synchronizingObject.BeginInvoke(new Action(() =>
            {
                UpdateUsage(context, textToTranslate, translated);
            }), null);
            return;
        }

        List<XmlElement> Elements = null;
        List<XmlElement> ElementsFound = new List<XmlElement>();

        if (TrElementByContext.TryGetValue(context, out Elements))
        {
            foreach (XmlElement el in Elements)
            {
                // GetAttribute returns an empty string for a missing id, so elements without an id
                // also pass the no-'.' test.
                string id = el.GetAttribute(ID);

                //select entries without '.' (= no sub-entries)
                if (id == null || !id.Contains("."))
                {
                    if (el.InnerText == textToTranslate)
                    {
                        ElementsFound.Add(el);
                    }
                }
            }

            //get the sub-entries of parent entries
            foreach (XmlElement el in ElementsFound.ToList().Where(x => x.HasAttribute(ID)))
            {
                string parentId = el.GetAttribute(ID) + ".";
                foreach (XmlElement el_ in Elements)
                {
                    string SubId = el_.GetAttribute(ID);
                    if (SubId.StartsWith(parentId))
                    {
                        ElementsFound.Add(el_);
                    }
                }
            }
            // Removes any element that was added more than once.
            ElementsFound = ElementsFound.Distinct().ToList();
        }
        else
        {
            // An unknown context gets an empty list registered now, so the created element lands
            // there.
            Elements = new List<XmlElement>();
            TrElementByContext.Add(context, Elements);
        }

        if (ElementsFound.Count == 0)
        {
            //create a new element
            XmlElement el = databaseDoc.CreateElement(MESSAGE);
            el.SetAttribute(CONTEXT, context);
            el.InnerText = textToTranslate;
            el.SetAttribute(TRANSLATION, translated);
            Elements.Add(el);
            ElementsFound.Add(el);
        }

        //Add elements to the last translated list
        foreach (XmlElement el in ElementsFound)
        {
            // Remove followed by Add moves an element that is already listed to the end. The event
            // fires inside the lock for each element.
            lock (LastTranslated)
            {
                // Remove/Add to ensure FIFO-Order
                if (LastTranslated.Contains(el))
                    LastTranslated.Remove(el);

                LastTranslated.Add(el);
                LastTranslatedChanged?.Invoke(el);
            }
        }
    }

    /// <summary>
    /// Reads the content of a translation file (e.g.: [TrDatabase_pt.xml]). 
    /// </summary>
    /// <param name="path">File that contains the translations.</param>
    /// <returns>Translations</returns>
    private static Dictionary<string, XmlElement> GetTranslations(string path)
    {
        // Indexes the child elements of the document's first node by id, with later duplicates
        // overwriting earlier ones. The loaded document is kept in translationDoc.
        var d = new Dictionary<string, XmlElement>();
        translationDoc = new XmlDocument();
        translationDoc.Load(path);
        foreach (XmlNode node in translationDoc.ChildNodes[0].ChildNodes)
        {
            XmlElement el = node as XmlElement;
            if (el is not null)
            {
                var id = el.GetAttribute(ID);
                if (!string.IsNullOrEmpty(id))
                {
                    d[id] = el;
                }
            }
        }
        return d;
    }

    /// <summary>
    /// Loads the translation database from translation folder.
    /// </summary>
    /// <param name="reload">If already loaded, whether should to reload it again?</param>
    internal static void LoadDatabase(bool reload = false)
    {
        // Load Translation database used for search the translations for the markers in the UI.
        // Database might be in different folders if fx the utility is running in a sub process.

        if (database != null && !reload) return;

        // The locations are tried in order. The first one where both TrDatabase.xml and its
        // language file exist is loaded.
        string[] safepaths =
        [
             // When running "on" the utility.
            @"../../translations/TrDatabase.xml",

            // When running in UT subfolder
            @"../translations/TrDatabase.xml",

            // When deploying
            @"TrDatabase.xml",
        ];

        foreach (var translationFile in safepaths)
        {
            // The ".." cancels the file-name segment. For example,
            // "../translations/TrDatabase.xml/../database/TrDatabase_pt.xml" becomes
            // "../translations/database/TrDatabase_pt.xml" once GetFullPath resolves it against
            // the current directory.
            var translationDatabase = Path.Combine(translationFile, $"../database/TrDatabase_{s_lang.ToLower()}.xml");
            if (File.Exists(translationFile))
            {
                var fileName = Path.GetFullPath(translationDatabase);

                if (File.Exists(fileName))
                {
                    database = new Dictionary<string, string[]>();

                    //Load the Original Document of Translations
                    databaseDoc = new XmlDocument();
                    databaseDoc.Load(translationFile);

                    //Load the file with the current language
                    var translatedElements = GetTranslations(fileName);

                    TranslationDatabasePath = fileName;

                    foreach (XmlNode node in databaseDoc.ChildNodes[0].ChildNodes)
                    {
                        XmlElement el = (node as XmlElement);
                        if (el != null)
                        {
                            var id = el.GetAttribute(ID);
                            var cid = el.GetAttribute(CID);

                            if (!string.IsNullOrEmpty(id))
                            {
                                XmlElement trEl;

                                //Update entries we already know
                                if (translatedElements.TryGetValue(id, out trEl))
                                {
                                    el.SetAttribute(TRANSLATION_STATE, trEl.GetAttribute(TRANSLATION_STATE));
                                    el.SetAttribute(ENTRY_STATE, trEl.GetAttribute(ENTRY_STATE));
                                    el.SetAttribute(PARAM, trEl.GetAttribute(PARAM));

                                    el.SetAttribute(TRANSLATION, trEl.InnerText);
                                }

                                // The cid values are space-separated and grouped under the parent
                                // id. For example, "240" with cid "c" followed by "240.1" with cid
                                // "a b" gives database["240"] = ["c","a","b"].
                                if (!string.IsNullOrEmpty(cid))
                                {
                                    var parentID = id;
                                    var commaPos = id.IndexOf('.');
                                    string[] cids = cid.Split(' ');
                                    if (commaPos != -1)
                                    {
                                        parentID = id.Substring(0, commaPos);
                                    }

                                    if (database.ContainsKey(parentID))
                                    {
                                        var existingCids = new List<string>(database[parentID]);

                                        existingCids.AddRange(cids);

                                        cids = existingCids.ToArray();
                                    }

                                    database[parentID] = cids;
                                }

                                if (!TrElementByID.ContainsKey(id))
                                {
                                    TrElementByID.Add(id, el);
                                }

                                var con = el.GetAttribute(CONTEXT);
                                if (!string.IsNullOrEmpty(con))
                                {
                                    List<XmlElement> Elements = null;
                                    if (!(TrElementByContext.TryGetValue(con, out Elements)))
                                    {
                                        Elements = new List<XmlElement>();
                                        TrElementByContext.Add(con, Elements);
                                    }

                                    Elements.Add(el);
                                }
                            }
                        }
                    }


                    // Only the first usable location is loaded. If none qualifies, database stays
                    // null and a later call tries again.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Gets the composed ids of the parent entry based on the child entry id.
    /// ex: if "240.1" is passed as the translationID, then the ids of "240" are returned.
    /// </summary>
    /// <param name="translationID">Id of the selected entry</param>
    public static string[] LookupCIDs(string translationID)
    {
        // A one-character id such as "7" returns null even if it exists in the database.
        if (!IsDatabaseLoaded) return null;

        if (string.IsNullOrEmpty(translationID) || translationID.Length < 2)
            return null;

        int first = translationID.IndexOf(".");
        if (first != -1)
            translationID = translationID.Substring(0, first);

        string[] translationIDs;
        if (database.TryGetValue(translationID, out translationIDs))
            return translationIDs;

        return null;
    }

}
}
