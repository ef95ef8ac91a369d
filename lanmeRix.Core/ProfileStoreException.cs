using System;

namespace lanmeRix.Core
{
    /// <summary>Something went wrong in the shared profile storage.</summary>
    public sealed class ProfileStoreException : Exception
    {
        /// <summary>
        /// The optional inner exception keeps the underlying cause.
        /// </summary>
        public ProfileStoreException(string message, Exception inner = null) : base(message, inner)
        {
        }
    }
}
