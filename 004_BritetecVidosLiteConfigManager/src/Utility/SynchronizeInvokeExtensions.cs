/*
 * BeginInvoke with the delegate alone on a synchronizing object (a lambda or an Action runs on
 * the object's thread, without arguments).
 */
using System;
using System.ComponentModel;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static class SynchronizeInvokeExtensions
    {
        public static IAsyncResult BeginInvoke(this ISynchronizeInvoke target, Delegate method)
        {
            return target.BeginInvoke(method, null);
        }
    }
}
