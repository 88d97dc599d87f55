/*
 * Tokens for APIs that authenticate: a token type derives from TokenBase, the host registers a
 * TokenContainer with the tokens, and RateLimitProvider (registered by AddApi for each container
 * that has no provider) hands them out in turn, so that the calls spread over all tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// The base of every token type
    /// </summary>
    public abstract class TokenBase
    {
    }

    /// <summary>
    /// The tokens of one type that the host registers
    /// </summary>
    public class TokenContainer<TTokenBase> where TTokenBase : TokenBase
    {
        /// <summary>The tokens</summary>
        public List<TTokenBase> Tokens { get; } = new List<TTokenBase>();

        /// <summary>Holds the given tokens</summary>
        public TokenContainer(IEnumerable<TTokenBase> tokens)
        {
            Tokens.AddRange(tokens);
        }
    }

    /// <summary>
    /// Hands out the registered tokens in turn
    /// </summary>
    public class RateLimitProvider<TTokenBase> : TokenProvider<TTokenBase> where TTokenBase : TokenBase
    {
        private readonly TTokenBase[] _tokens;
        private int _next = -1;

        /// <summary>Takes the tokens of the container</summary>
        public RateLimitProvider(TokenContainer<TTokenBase> container)
        {
            _tokens = container.Tokens.ToArray();
        }

        /// <inheritdoc />
        protected internal override ValueTask<TTokenBase> GetAsync(string header = "", CancellationToken cancellation = default)
        {
            if (_tokens.Length == 0)
                throw new InvalidOperationException($"No {typeof(TTokenBase).Name} is registered.");

            int index = (int)((uint)Interlocked.Increment(ref _next) % (uint)_tokens.Length);
            return new ValueTask<TTokenBase>(_tokens[index]);
        }
    }
}
