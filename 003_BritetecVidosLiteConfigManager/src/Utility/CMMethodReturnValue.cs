/*
 * Packages a method's outcome as an error flag, message and result object; each constructor sets a
 * subset, leaving the others at false, an empty string or null.
 */
namespace Britetec.VidosLite.ConfigManager.Utility;

public class CMMethodReturnValue
{
    public bool Error;

    public string ErrorMessage = "";

    public object Result;

    public CMMethodReturnValue()
    {
    }

    public CMMethodReturnValue(object result)
    {
        Result = result;
    }

    public CMMethodReturnValue(bool error)
    {
        Error = error;
    }

    public CMMethodReturnValue(bool error, string errorMessage, object result = null)
    {
        Error = error;
        ErrorMessage = errorMessage;
        Result = result;
    }
}
