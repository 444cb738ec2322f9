/*
 * Declares the public read-only views of text messages and voicemail records, and a page type for
 * each built on IRecordList. Here dates are DateTime and durations are TimeSpan. The internal
 * ShortMessage and VoicemailRecord classes implement these views and are serialized as epoch
 * milliseconds and whole seconds.
 */
using System;
using System.Collections.Generic;

namespace Pritenex
{
    public interface IShortMessage
    {
        long Id { get; }
        DateTime Date { get; }
        string MessageClass { get; }
        string Subject { get; }
        string Message { get; }
        string Attachment { get; }
        string FileName { get; }
        string MimeType { get; }
        string From { get; }
        IList<string> To { get; }
        bool IsNew { get; }
    }

    public interface IVoicemailRecord
    {
        long Id { get; }
        DateTime Date { get; }
        TimeSpan Duration { get; }
        string From { get; }
        string Cnam { get; }
        bool IsNew { get; }
        string Url { get; }
        bool InNetwork { get; }
    }

    /// <summary>
    /// A page of text messages.
    /// </summary>
    public interface IMessageRecords : IRecordList<IShortMessage>
    {
    }

    /// <summary>
    /// A page of voicemail records.
    /// </summary>
    public interface IVoicemailRecords : IRecordList<IVoicemailRecord>
    {
    }
}
