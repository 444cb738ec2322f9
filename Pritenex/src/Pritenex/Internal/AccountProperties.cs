/*
 * Account settings sent and received as two data-contract string fields.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class AccountProperties : IAccountProperties
  {
    /// <summary>
    /// Starts both fields as empty strings, not null.
    /// </summary>
    public AccountProperties()
    {
      this.DoNotDisturb = string.Empty;
      this.SmsNotifications = string.Empty;
    }
    /// <summary>
    /// Copy constructor that reads both values from any IAccountProperties; a null argument throws
    /// when it is read.
    /// </summary>
    public AccountProperties(IAccountProperties prop)
    {
      this.DoNotDisturb = prop.DoNotDisturb;
      this.SmsNotifications = prop.SmsNotifications;
    }
    [DataMemberAttribute(Name = "doNotDisturb")]
    public string DoNotDisturb {set;get;}
    [DataMemberAttribute(Name = "smsNotifications")]
    public string SmsNotifications {set;get;}
  }
}
