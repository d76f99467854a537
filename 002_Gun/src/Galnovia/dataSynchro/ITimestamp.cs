namespace Galnovia.dataSynchro
{
    /// <summary>
    /// Source of a trusted time (seconds since 1970) for dating the player's data.
    /// </summary>
    public interface ITimestamp
    {
        bool IsTimestampAvailable();

        /// <summary>
        /// Negative while the time is not known.
        /// </summary>
        long GetTimestamp();
    }
}
