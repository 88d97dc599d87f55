/*
 * Base for disposable types: Dispose and the finalizer both route into Dispose(bool), which marks
 * the instance disposed only once.
 */
namespace Mivotra.Config.ConfigManager.Shared.Disposable
{
  public abstract class SafeDisposable: ISafeDisposable
  {
    private bool _disposed;

    ~SafeDisposable()
    {
      this.Dispose(false);
    }

    public void Dispose()
    {
      this.Dispose(true);
      System.GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (this._disposed)
        return;
      this._disposed = true;
    }
  }
}
