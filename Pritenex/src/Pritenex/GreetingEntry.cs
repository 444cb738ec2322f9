/*
 * Greeting record mapped to its wire field names by data-contract serialization; the Order values
 * fix the sequence the members are written in, type first and id last.
 */
using System.Runtime.Serialization;

namespace Pritenex
{
  [DataContract]
  public class GreetingEntry : IGreeting
  {
    [DataMember(Name = "type", Order = 0)]
    public string Type {set;get;}
    [DataMember(Name = "isDefault", Order = 1)]
    public bool IsDefault {set;get;}
    [DataMember(Name = "date", Order = 2)]
    public string Date {set;get;}
    [DataMember(Name = "url", Order = 3)]
    public string Url {set;get;}
    [DataMember(Name = "greeting", Order = 4)]
    public string Greeting {set;get;}
    [DataMember(Name = "id", Order = 5)]
    public string Id {set;get;}
  }
}
