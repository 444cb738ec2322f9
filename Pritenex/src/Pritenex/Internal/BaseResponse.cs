/*
 * Holds the fields every API reply carries: a numeric code and an optional error message.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class BaseResponse : IBaseResponse
  {
    [DataMemberAttribute(Name = "code", IsRequired = true)]
    public int Code {set;get;}
    [DataMemberAttribute(Name = "errorMessage", IsRequired = false)]
    public string ErrorMessage {set;get;}
    [IgnoreDataMember]
    public LaxResponseCode LaxResponseCode
    {
      get
      {
        // The enum form is used only when the enum defines the raw code; any undefined code reads
        // as InternalServerError, while Code still keeps the raw number.
        if(System.Enum.IsDefined(typeof(LaxResponseCode), this.Code))
        {
          return (LaxResponseCode)this.Code;
        }
        return LaxResponseCode.InternalServerError;
      }
    }
  }
}
