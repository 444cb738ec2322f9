using Pritenex.Internal;
using System.Collections.Generic;

namespace Pritenex
{
    /// <summary>
    /// Combined activity feed: the record lists and the total counts for each kind.
    /// </summary>
    public interface IAllActivity
    {
        IList<IShortMessage> MessageRecords { get; }
        IList<IVoicemailRecord> VoicemailRecords { get; }
        IList<ICallRecord> CallRecords { get; }
        long TotalActivityCount { get; }
        long TotalSMSCount { get; }
        long TotalVMCount { get; }
        long TotalCallsCount { get; }
    }

    #region ErrorResponse

    /// <summary>
    /// Common error fields: the numeric code, its message and the parsed response code.
    /// </summary>
    public interface IBaseResponse
    {
        int Code { get; }
        string ErrorMessage { get; }
        LaxResponseCode LaxResponseCode { get; }
    }
    #endregion

    /// <summary>
    /// The result of a version check. UpdateUrl gives the location of an update.
    /// </summary>
    public interface IVersionInformation
    {
        /// <summary>
        /// Gets the lax response code.
        /// </summary>
        /// <value>The lax response code.</value>
        LaxResponseCode LaxResponseCode { get; }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>The message.</value>
        string Message { get; }

        /// <summary>
        /// Gets the update URL.
        /// </summary>
        /// <value>The update URL.</value>
        string UpdateUrl { get; }
    }
}
