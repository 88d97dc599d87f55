/*
 * States of a licensing service connection: missing credentials, connecting, available, error or
 * failed authentication.
 */
namespace Britetec.VidosLite.ConfigManager.Components.CBSLicensing
{
   public enum CBSLCStatusEn
   {
      /// <summary>
      /// Declared first, so it is 0 and the value of any unset field of this type.
      /// </summary>
      Unknown,

      /// <summary>
      /// CBSTeaID and-or password are not (correctly) defined
      /// </summary>
      CredentialNotSet,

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
      Error,

      /// <summary>
      /// auth was not successful
      /// </summary>
      AuthFailed
   }
}
