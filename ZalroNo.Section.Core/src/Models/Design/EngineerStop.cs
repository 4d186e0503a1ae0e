using System.Threading;

namespace ZalroNo.Section.Core.Models.Design
{
    /// <summary>
    /// The engineer's stop, passed into a search rather than held by it.
    /// </summary>
    public readonly record struct EngineerStop(CancellationToken Token)
    {
        public static EngineerStop None => new EngineerStop(CancellationToken.None);

        /// <summary>
        /// Reads the token on each call, so a stop requested after this value was made still shows.
        /// </summary>
        public bool Requested => Token.IsCancellationRequested;
    }
}
