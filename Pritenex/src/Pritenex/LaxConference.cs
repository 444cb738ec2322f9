using System.Collections.Generic;

namespace Pritenex
{
    #region IConferenceKey

    /// <summary>
    /// Number and key used to join a conference.
    /// </summary>
    public interface IConferenceKey
    {
        string Number { get; }
        string ConferenceKey { get; }
    }

    #endregion

    #region IParticipant

    /// <summary>
    /// A single party in a conference call.
    /// </summary>
    public interface IParticipant
    {
        /// <summary>
        /// Gets the party ID.
        /// </summary>
        /// <value>The party ID.</value>
        long Id { get; }

        /// <summary>
        /// Gets the number that the party is on.
        /// </summary>
        /// <value>The number that the party is on.</value>
        string Number { get; }

        /// <summary>
        /// Gets the Cnam (caller name) of the number that the party is on.
        /// </summary>
        /// <value>The Cnam (caller name) of the number that the party is on.</value>
        string Cnam { get; }
    }

    #endregion

    #region IConferenceState

    /// <summary>
    /// Current state of a conference: the parties on the call.
    /// </summary>
    public interface IConferenceState
    {
        IList<IParticipant> Participants { get; }
    }

    #endregion
}
