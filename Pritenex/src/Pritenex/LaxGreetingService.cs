/*
 * Declares greeting records, which hold their date and URL as strings along with a type and a
 * default flag. Also declares the result of an upload, which pairs a list of per-type integer
 * statuses with the resulting greetings list.
 */
using System;
using System.Collections.Generic;
using Pritenex.Internal;

namespace Pritenex
{
    public interface IGreetings
    {
        IList<IGreeting> Greetings { get; }
    }

    public interface IGreeting
    {
        string Type { get; }
        bool IsDefault { get; }
        string Date { get; }
        string Url { get; }
        string Greeting { get; }
        string Id {get;}
    }

    public interface IGreetingUploadStatus
    {
        string Type { get; }
        int Status { get; }
    }

    public interface IGreetingsUploadResult
    {
        IList<IGreetingUploadStatus> UploadStatus { get; }
        IList<IGreeting> Greetings { get; }
    }
}
