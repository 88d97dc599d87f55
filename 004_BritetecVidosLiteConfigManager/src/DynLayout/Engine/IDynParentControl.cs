/*
 * What a control may ask of the
 * page that holds it (Info.IDynParentControl): show or hide the page's loading animation.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface IDynParentControl
    {
        void SetLoadingAnimation(bool on);
    }
}
