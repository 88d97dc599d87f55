/*
 * Target kinds: Devices is 0, VideoInputs 1, Unknown 2.
 */
namespace Britetec.VidosLite.ConfigManager.Controls
{
   public enum TargetMode
   {
      Devices = 0,

      VideoInputs,

      Unknown
   };
}
