/*
 * What a hook call gets besides its
 * own arguments (the control that triggers it and that control's value), and what it gives back.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public class ExecParams
    {
        /// <summary>AbsoluteCID of the control the hook runs for (the hook's CID).</summary>
        public string CID { get; set; } = "";

        /// <summary>Value of that control (the hook's Value).</summary>
        public string Value { get; set; } = "";

        public ExecParams()
        {
        }

        public ExecParams(string cid, string value)
        {
            CID = cid;
            Value = value;
        }
    }

    public class ExecuteGeneratedMethodResult
    {
        /// <summary>False when the library holds no method of that name.</summary>
        public bool Found { get; set; }

        /// <summary>What the method returned (null for void).</summary>
        public object ReturnValue { get; set; }

        /// <summary>The exception the method threw, if any.</summary>
        public Exception Error { get; set; }

        /// <summary>The action the method stopped with Abort (e.g. "SAVE"), else null.</summary>
        public string Abort { get; set; }

        public bool Success
        {
            get { return Found && Error == null; }
        }
    }
}
