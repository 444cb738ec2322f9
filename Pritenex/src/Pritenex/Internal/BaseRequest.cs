using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  /// <summary>
  /// Fields every request carries; all are marked required for serialization.
  /// </summary>
  [DataContract]
  class BaseRequest
  {
    /// <summary>
    /// Secure value that restricts API access to approved applications
    /// </summary>
    [DataMemberAttribute(Name = "apiKey", IsRequired = true)]
    public string ApiKey {set;get;}
    /// <summary>
    /// Identifies the version of the API
    /// </summary>
    [DataMemberAttribute(Name = "apiVersion", IsRequired = true)]
    public int ApiVersion {set;get;}
    /// <summary>
    /// Identifies the version of the application
    /// </summary>
    [DataMemberAttribute(Name = "appVersion", IsRequired = true)]
    public string AppVersion {set;get;}
  }
}
