/*
 * Builds a store key such as "CurrentUser_My" by joining the location and name with an underscore.
 */
using System.Security.Cryptography.X509Certificates;

namespace Mivotra.Config.ConfigManager.Shared.Extensions
{
  public static class StoreLocationExtensions
  {
    public static string GetTarget(this StoreLocation location, StoreName name)
    {
      return string.Format("{0}_{1}", location, name);
    }
  }
}
