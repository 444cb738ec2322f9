/*
 * Version-check request carrying app family and current version; it derives from BaseRequest, so
 * no access token is sent.
 */
using System.Runtime.Serialization;
namespace Pritenex.Internal
{
  [DataContract]
  class CheckVersionRequest : BaseRequest
  {
    [DataMemberAttribute(Name="appFamily")]
    public string AppFamily { set;get;}
    [DataMemberAttribute(Name="currentVersion")]
    public string CurrentVersion { set;get;}
  }
}
