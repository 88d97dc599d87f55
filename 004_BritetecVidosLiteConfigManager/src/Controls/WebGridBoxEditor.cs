/*
 * Written for this build (the WebGridBoxChanged delegate names it and the first commit lacks it):
 * the grid box editor of the web view. Nothing calls a member of it.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class WebGridBoxEditor
    {
    }
}
