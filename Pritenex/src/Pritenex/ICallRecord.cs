/*
 * Declares a read-only call record with an optional date, duration and cost, and a page type for
 * such records built on IRecordList.
 */
using Pritenex.Internal;
using System;

namespace Pritenex
{
    public interface ICallRecord
    {
        long Id { get; }
        DateTime? Date { get; }
        string Type { get; }
        TimeSpan? Duration { get; }
        string From { get; }
        string FromCnam { get; }
        string To { get; }
        string ToCnam { get; }
        decimal? Cost { get; }
    }

    /// <summary>
    /// A page of call records.
    /// </summary>
    public interface ICallRecords : IRecordList<ICallRecord>
    {
    }
}
