/*
 * Contract for controls that can collapse and expand.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
    interface ICollapseExpand
    {
        void Collapse();
        void Expand();
    }
}
