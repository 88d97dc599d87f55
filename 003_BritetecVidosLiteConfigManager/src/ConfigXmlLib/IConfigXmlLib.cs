/*
 * Declares a library that runs a method by name for a tab page. The arguments come as an object
 * array plus ExecParams, and the result is an ExecuteGeneratedMethodResult. Shutdown ends the
 * library and Signature exposes a string.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.ConfigXmlLib
{
    public interface IConfigXmlLib : IReflectionAware
    {
        ExecuteGeneratedMethodResult ExecuteGeneratedMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);
        ExecuteGeneratedMethodResult ExecuteMethod(LogicDynTabPage parent, string name, object[] _params, ExecParams execParams);
        void Shutdown();

        string Signature { get; }
    }
}
