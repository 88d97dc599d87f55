/*
 * Abstract base for asynchronous sources of TokenBase-derived tokens; subclasses implement
 * GetAsync, taking an optional header string and cancellation token.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Mivotra.DownloadManager.Client.Generated.Client;

namespace Mivotra.DownloadManager.Client.Generated
{
    public abstract class TokenProvider<TTokenBase>
        where TTokenBase : TokenBase
    {
        protected internal abstract ValueTask<TTokenBase> GetAsync(string header = "", CancellationToken cancellation = default);
    }
}
