/*
 * Times named test markers and writes the results as an XML test-suite report. Start loads an
 * optional config and turns timing on. Begin records a start time for each marker, End turns that
 * into a RuntimeItem holding the elapsed time, and Close writes the collected items to
 * TestProcessor.xml in the application's log folder. All state lives in one lazily created shared
 * instance that the static wrappers reach, and the marker table is guarded by a lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    public class TestProcessor
    {
        private Dictionary<TPTestEn, DateTime> m_activeMarkers = new Dictionary<TPTestEn, DateTime>();
        private List<RuntimeItem> m_runtimeItems = new List<RuntimeItem>();
        public enum Status { None, ReadyToStart, Running, Finished }
        private static TestProcessor m_instance;
        /// <summary>
        /// Display names for the report and the log; markers that are not listed fall back to their
        /// enum name.
        /// </summary>
        private Dictionary<TPTestEn, string> m_testMap = new Dictionary<TPTestEn, string>() { { TPTestEn.None, "None" },
            { TPTestEn.StartApp, tr("Start application") },
            { TPTestEn.StopApp, tr("Stop application") } };

        private static TestProcessor Instance
        {
            get
            {
                if (m_instance == null)
                    m_instance = new TestProcessor();

                return m_instance;
            }
        }

        public static bool Active { get; set; }

        private static string tr(string text)
        {
            return Britetec.Translator.Translate("TestProcessor", text);
        }

        private string TestName(TPTestEn test)
        {
            string name;
            return m_testMap.TryGetValue(test, out name) ? name : test.ToString();
        }

        public static void Start()
        {
            Instance.LoadConfig();
            Active = true;
        }

        public static void Close()
        {
            Instance.ClosePriv();
        }

        /// <summary>
        /// Writes nothing unless Start has run. Otherwise it writes each measured item in the order
        /// End recorded it, including repeated runs of the same marker.
        /// </summary>
        public void ClosePriv()
        {
            if (!Active)
                return;

            StringBuilder strBld = new StringBuilder();

            strBld.AppendLine("<?xml version='1.0' encoding='UTF-8'?>");

            DateTime now = DateTime.Now;

            // The report id has the form day.month.year_hour:minute:second.millisecond, with
            // two-digit time parts and three-digit milliseconds.
            string testsuitesId = string.Format("{0}.{1}.{2}_{3:d2}:{4:d2}:{5:d2}.{6:d3}",
                now.Day, now.Month, now.Year, now.Hour, now.Minute, now.Second, now.Millisecond);

            TimeSpan totalTimeSpan = new TimeSpan();

            foreach (RuntimeItem ri in m_runtimeItems)
                totalTimeSpan = totalTimeSpan.Add(ri.TimeSpan);

            // Only the hours, minutes, seconds and milliseconds components are printed, so a total
            // of 1 hour, 2 minutes and 3.004 seconds becomes 01:02:03.004 and whole days do not
            // appear.
            string time = string.Format("{0:d2}:{1:d2}:{2:d2}.{3:d3}", totalTimeSpan.Hours, totalTimeSpan.Minutes, totalTimeSpan.Seconds, totalTimeSpan.Milliseconds);
            strBld.AppendLine(string.Format("<testsuites id='{0}' name='{1}' tests='{2}' time='{3}'>", testsuitesId, "Configuration Manager, version " + VersionInfo.ShortVersion, m_runtimeItems.Count, time));

            foreach (RuntimeItem ri in m_runtimeItems)
            {
                string riTime = string.Format("{0:d2}:{1:d2}:{2:d2}.{3:d3}",
                    ri.TimeSpan.Hours, ri.TimeSpan.Minutes, ri.TimeSpan.Seconds, ri.TimeSpan.Milliseconds);
                // The test name serves as both id and name, and it is XML-escaped so that
                // characters such as & or ' in a translated name keep the attribute valid.
                strBld.AppendLine(string.Format("\t<testcase id='{0}' name='{0}' time='{1}'/>", System.Security.SecurityElement.Escape(TestName(ri.Test)), riTime));
            }

            strBld.AppendLine("</testsuites>");

            string error;
            FileTools.WriteFile(System.IO.Path.Combine(Config.GetLogPath(Config.App.ConfigManager), "TestProcessor.xml"), strBld.ToString(), out error);
        }

        public static void Begin(TPTestEn test)
        {
            Instance.BeginPriv(test);
        }

        public void BeginPriv(TPTestEn test)
        {
            // StartApp is accepted before Start has set Active, so application start-up can be
            // timed before the config is loaded. Other markers are ignored until then.
            if (!Active && test != TPTestEn.StartApp)
                return;

            lock (m_activeMarkers)
            {
                if (!m_activeMarkers.ContainsKey(test))
                {
                    m_activeMarkers.Add(test, DateTime.Now);
                    return;
                }

                // Calling Begin again before End restarts the marker's clock.
                m_activeMarkers[test] = DateTime.Now;
            }
        }

        public static void End(TPTestEn test)
        {
            Instance.EndPriv(test);
        }

        public void EndPriv(TPTestEn test)
        {
            if (!Active)
                return;

            lock (m_activeMarkers)
            {
                DateTime begin;

                // An End without a matching Begin records nothing.
                if (!m_activeMarkers.TryGetValue(test, out begin))
                    return;

                RuntimeItem realTime = new RuntimeItem(test, DateTime.Now.Subtract(begin));

                m_runtimeItems.Add(realTime);

                // Removing the marker means a second End is ignored until a new Begin, and the
                // same marker can be timed repeatedly, with each run adding its own item.
                m_activeMarkers.Remove(test);

                CmLog.Log(LoggingCategory.TestProcessor, string.Format("Test: {0}, time: {1:d2}:{2:d2}:{3:d2}.{4:d3}", TestName(test),
                    realTime.TimeSpan.Hours, realTime.TimeSpan.Minutes, realTime.TimeSpan.Seconds, realTime.TimeSpan.Milliseconds));
            }
        }

        /// <summary>
        /// Reads tpconfig.xml from the application root, and logs and stops if the XML reader
        /// reports an error.
        /// </summary>
        private void LoadConfig()
        {
            string path = System.IO.Path.Combine(Config.GetConfPathAppRoot(), "tpconfig.xml");

            if (string.IsNullOrEmpty(path))
                return;

            XmlDocumentResult result = XmlTools.GetXmlDocumentFromFile(path, false);

            if (!string.IsNullOrEmpty(result.Error))
            {
                CmLog.Log(LoggingCategory.TestProcessor, $"Error open config file: {result.Error}");
                return;
            }

            XmlNode nodeConfig = OnvifTools.GetNode(result.XmlDocument.ChildNodes, "config");

            if (nodeConfig == null)
                return;
        }
    }
}
