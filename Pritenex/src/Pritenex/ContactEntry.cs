/*
 * Maps a contact record between its wire field names and .NET properties through data-contract
 * serialization. After reading, a callback copies the nullable wire id into the plain Id, and the
 * interface view of the phone list is built as a new list on each read.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace Pritenex
{
  [DataContract]
  public class ContactEntry : IContact
  {
    [DataMember(Name = "contactId")]
    public long? IdDT {set;get;}
    public long Id {set;get;}
    [DataMember(Name = "firstName")]
    public string FirstName {set;get;}
    [DataMember(Name = "lastName")]
    public string LastName {set;get;}
    [DataMember(Name = "contactType")]
    public string Type {set;get;}
    [DataMember(Name = "email")]
    public string Email {set;get;}
    [DataMember(Name = "company")]
    public string Organization {set;get;}
    [DataMember(Name = "numbers")]
    public IList<ContactPhone> Phone {set;get;}
    [OnDeserialized]
    void OnDeserialized(StreamingContext c)
    {
      // A missing or null contactId becomes 0, so Id always holds a value once deserialization
      // ends.
      this.Id = this.IdDT.HasValue ? this.IdDT.Value : 0;
    }
    IList<IContactPhone> IContact.Phone
    {
      get
      {
        // Gives null when no numbers were read; otherwise each call returns a new list, so changes
        // to it do not reach Phone.
        return this.Phone == null ? null : this.Phone.Select(x => (IContactPhone)x).ToList();
      }
    }
  }
}
