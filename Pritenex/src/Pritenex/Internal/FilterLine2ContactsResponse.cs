/*
 * Filter reply whose line2Numbers list also serves as Numbers for IPhoneNumbers through an
 * explicit interface property, returning the same sequence rather than a copy.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Pritenex.Internal
{
  [DataContract]
  class FilterLine2ContactsResponse : BaseResponse, IPhoneNumbers
  {
    IEnumerable<string> IPhoneNumbers.Numbers
    {
      get{return this.Line2Numbers;}
    }
    [DataMemberAttribute(Name = "line2Numbers")]
    public IEnumerable<string> Line2Numbers {set;get;}
  }
}
