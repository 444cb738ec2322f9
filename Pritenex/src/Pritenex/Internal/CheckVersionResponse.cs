/*
 * Version-check reply adding a message and update link to the common code and error message.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class CheckVersionResponse : BaseResponse, IVersionInformation
  {
    [DataMemberAttribute(Name = "message")]
    public string Message {set;get;}
    [DataMemberAttribute(Name = "updateUrl")]
    public string UpdateUrl {set;get;}
  }
}
