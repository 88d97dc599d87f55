/*
 * The tag of one BiCom request of
 * the Bilinx page loader: the load it belongs to and the BiCom command whose answer it carries.
 */
namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComCommandData
    {
        public BiComCommandData(BiComLoadData loadHelper, string command)
        {
            LoadHelper = loadHelper;
            Command = command;
        }

        public BiComLoadData LoadHelper { get; private set; }
        public string Command { get; private set; }
    }
}
