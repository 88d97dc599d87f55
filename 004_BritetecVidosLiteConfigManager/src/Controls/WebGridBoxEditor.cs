/*
 * The grid box editor of the web view. Nothing calls a member of it.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class WebGridBoxEditor
    {
    }
}
