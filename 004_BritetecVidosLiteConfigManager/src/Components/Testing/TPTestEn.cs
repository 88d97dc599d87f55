/*
 * Named timing points for profiling tests.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Testing
{
   public enum TPTestEn
   {
      /// <summary>
      /// None is 0, meaning no timing point is chosen.
      /// </summary>
      None,

      /// <summary>
      /// start time profiler
      /// </summary>
      StartApp,

      /// <summary>
      /// stop time profiler
      /// </summary>
      StopApp,

      /// <summary>
      /// load db
      /// </summary>
      LoadDatabase
   }
}
