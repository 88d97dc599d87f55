/*
 * Holds an optional value: IsSet tells a value that was given (even null) from one left out, so
 * that models write only the members that were set.
 */
namespace Mivotra.DownloadManager.Client.Generated.Client
{
    /// <summary>
    /// A wrapper for operation parameters and model members that are not required
    /// </summary>
    public struct Option<TType>
    {
        /// <summary>
        /// True when a value was given
        /// </summary>
        public bool IsSet { get; }

        /// <summary>
        /// The value, or the default of TType when none was given
        /// </summary>
        public TType Value { get; }

        /// <summary>
        /// Wraps a given value
        /// </summary>
        public Option(TType value)
        {
            IsSet = true;
            Value = value;
        }

        /// <summary>
        /// Lets a plain value stand where an Option is expected
        /// </summary>
        public static implicit operator Option<TType>(TType value) => new Option<TType>(value);
    }
}
