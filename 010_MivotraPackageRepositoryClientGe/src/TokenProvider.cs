using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.PackageRepository.Client.Generated
{
    public abstract class TokenProvider<TTokenBase>
        where TTokenBase : Client.TokenBase
    {
        /// <summary>
        /// The method that is used for value retrieval.
        /// </summary>
        /// <param name="header">The recently used value.</param>
        /// <param name="cancellation">A cancellation token to cancel long async calls.</param>
        /// <returns></returns>
        protected internal abstract ValueTask<TTokenBase> GetAsync(string header = "", CancellationToken cancellation = default);
    }
}
