/*
 * Exposes two read-only sequences of phone number strings.
 */
using System.Collections.Generic;

namespace Pritenex
{
    public interface IPhoneNumbers
    {
        IEnumerable<string> Line2Numbers { get; }
        IEnumerable<string> Numbers { get; }
    }
}
