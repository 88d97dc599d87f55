/*
 * Pairs a test marker with the time measured between its begin and end calls.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
    internal class RuntimeItem
    {
        public TPTestEn Test { get; set; }
        public TimeSpan TimeSpan { get; set; }

        public RuntimeItem(TPTestEn test, TimeSpan timeSpan)
        {
            Test = test;
            TimeSpan = timeSpan;
        }
    }
}
