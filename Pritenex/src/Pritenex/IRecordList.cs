/*
 * Generic record page: a list of records plus a total row count.
 */
using System.Collections.Generic;

namespace Pritenex
{
    public interface IRecordList<T>
    {
        long TotalRowCount { get; }
        IList<T> Records { get; }
    }
}
