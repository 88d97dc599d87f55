/*
 * Adds no members to IDisposable, so implementers only need Dispose.
 */
namespace Mivotra.Config.ConfigManager.Shared.Disposable
{
  public interface ISafeDisposable : System.IDisposable
  {
  }
}
