/*
 * Declares a message receipt: an ID, a timestamp and a list of send results, each pairing a To
 * number with a LaxResponseCode.
 */
using Pritenex.Internal;
using System;
using System.Collections.Generic;

namespace Pritenex
{
    public interface IMessageReceipt
    {
        long Id { get; }
        DateTime Timestamp { get; }
        IList<ISendMessageResult> SendResults { get; }
    }

    public interface ISendMessageResult
    {
        string To { get; }
        LaxResponseCode Code { get; }
    }
}
