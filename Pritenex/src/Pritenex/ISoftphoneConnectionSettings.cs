/*
 * Read-only softphone settings: a list of connection strings and a dialer number.
 */
using System.Collections.Generic;

namespace Pritenex
{
    public interface ISoftphoneConnectionSettings
    {
        IList<string> Connection { get; }
        string DialerNumber { get; }
    }
}
