/*
 * Connection states of a telemetry client: unknown, connecting, available or error.
 */
namespace Britetec.VidosLite.ConfigManager.Components.Telemetry
{
   /// <summary>
   /// Members are numbered 0 to 3 in declaration order, so Unknown is the value of an unset field.
   /// </summary>
   public enum TelemetryClientStatusEn
   {
      /// <summary>
      /// default state
      /// </summary>
      Unknown,

      /// <summary>
      /// service tries to connect / connection is attempted
      /// </summary>
      TryConnect,

      /// <summary>
      /// service and website are reachable and information can be received
      /// </summary>
      Available,

      /// <summary>
      /// permanent error or error that can be handled (might be, eg timeout)
      /// </summary>
      Error
   }
}
