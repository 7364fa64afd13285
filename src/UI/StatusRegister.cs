namespace Agilent.Cdf.Api.UI
{
    /// <summary>
    /// A status register is a collection of conditions that form part of a status data structure.
    /// </summary>
    public abstract class StatusRegister : StatusDataStructure
    {
        /// <summary>
        /// Sets the condition bit on this status register.
        /// </summary>
        /// <param name="location">The bit to set on this status byte.</param>
        /// <param name="sessionId">The session for which to set the summary bit.  If <see langword="null"/> it sets the condition bit
        /// in a generic form which applies to all sessions.</param>
        /// <param name="clearInProgress">If <see langword="true"/>then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        internal abstract void SetConditionBit(byte location, SessionId sessionId, bool clearInProgress);


        /// <summary>
        /// Clears a condition on this status register.
        /// </summary>
        /// <param name="location">The bit to clear on this status byte.</param>
        /// <param name="sessionId">The session for which to update this condition.  If <see langword="null"/> then this condition
        /// applies to all sessions.</param>
        /// <param name="clearInProgress">If <see langword="true"/>then the instrument is clearing all conditions as a side effect
        /// of another operation (such as a *cls) and is giving all connected registers the chance to refresh their
        /// state in a consistent manner.  Should abort as much work as possible when <see langword="true"/>.</param>
        internal abstract void ClearConditionBit(byte location, SessionId sessionId, bool clearInProgress);
    }
}
