/*
 * Internal interface with two calls, Collapse and Expand.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    internal interface ICollapseExpand
    {
        void Collapse();
        void Expand();
    }
}
