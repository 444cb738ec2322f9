/*
 * Declares account information whose properties hold do-not-disturb and SMS notification settings
 * as strings.
 */
using Pritenex.Internal;

// Account Information

namespace Pritenex
{
    public interface IAccountInformation
    {
        IAccountProperties AccountProperties { get; }
    }

    public interface IAccountProperties
    {
        string DoNotDisturb { get; }
        string SmsNotifications { get; }
    }
}
