/*
 * Carries an error flag, its message and a result object, which the constructor leaves null.
 */
namespace Britetec.VidosLite.ConfigManager.Utility;

public class CMEventArgs
{
    public bool Error;

    public string ErrorMessage = "";

    public object Result;

    public CMEventArgs(bool error, string errorMessage)
    {
        Error = error;
        ErrorMessage = errorMessage;
    }
}
