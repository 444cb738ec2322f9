// Stand-in for the data classes of the Google.Apis.PeopleService.v1 package (see
// PeopleServiceService.cs): the members that ContactsSourceGoogle reads and sets, under the
// People API's JSON names.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.PeopleService.v1.Data
{
    /// <summary>
    /// This stub holds only the members listed, while the package's Person has many more, such as
    /// birthdays and URLs. By Newtonsoft's default, JSON fields with no matching member are dropped
    /// on deserialization here.
    /// </summary>
    public class Person : IDirectResponseSchema
    {
        [JsonProperty("resourceName")] public virtual string ResourceName { get; set; }
        [JsonProperty("metadata")] public virtual PersonMetadata Metadata { get; set; }
        [JsonProperty("names")] public virtual IList<Name> Names { get; set; }
        [JsonProperty("organizations")] public virtual IList<Organization> Organizations { get; set; }
        [JsonProperty("addresses")] public virtual IList<Address> Addresses { get; set; }
        [JsonProperty("biographies")] public virtual IList<Biography> Biographies { get; set; }
        [JsonProperty("emailAddresses")] public virtual IList<EmailAddress> EmailAddresses { get; set; }
        [JsonProperty("phoneNumbers")] public virtual IList<PhoneNumber> PhoneNumbers { get; set; }
        [JsonProperty("memberships")] public virtual IList<Membership> Memberships { get; set; }
        [JsonProperty("photos")] public virtual IList<Photo> Photos { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class PersonMetadata
    {
        [JsonProperty("deleted")] public virtual bool? Deleted { get; set; }
    }

    public class FieldMetadata
    {
        [JsonProperty("primary")] public virtual bool? Primary { get; set; }
    }

    public class Name
    {
        [JsonProperty("displayName")] public virtual string DisplayName { get; set; }
        [JsonProperty("givenName")] public virtual string GivenName { get; set; }
        [JsonProperty("familyName")] public virtual string FamilyName { get; set; }
        [JsonProperty("honorificPrefix")] public virtual string HonorificPrefix { get; set; }
        [JsonProperty("unstructuredName")] public virtual string UnstructuredName { get; set; }
    }

    public class Organization
    {
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("title")] public virtual string Title { get; set; }
    }

    public class Address
    {
        [JsonProperty("formattedValue")] public virtual string FormattedValue { get; set; }
    }

    public class Biography
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class EmailAddress
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
    }

    public class PhoneNumber
    {
        [JsonProperty("value")] public virtual string Value { get; set; }
        [JsonProperty("canonicalForm")] public virtual string CanonicalForm { get; set; }
        [JsonProperty("type")] public virtual string Type { get; set; }
        [JsonProperty("metadata")] public virtual FieldMetadata Metadata { get; set; }
    }

    public class Membership
    {
        [JsonProperty("contactGroupMembership")] public virtual ContactGroupMembership ContactGroupMembership { get; set; }
    }

    public class ContactGroupMembership
    {
        [JsonProperty("contactGroupResourceName")] public virtual string ContactGroupResourceName { get; set; }
    }

    public class Photo
    {
        [JsonProperty("url")] public virtual string Url { get; set; }
    }

    public class ListConnectionsResponse : IDirectResponseSchema
    {
        [JsonProperty("connections")] public virtual IList<Person> Connections { get; set; }
        [JsonProperty("nextPageToken")] public virtual string NextPageToken { get; set; }
        [JsonProperty("nextSyncToken")] public virtual string NextSyncToken { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }

    public class ContactGroup : IDirectResponseSchema
    {
        [JsonProperty("resourceName")] public virtual string ResourceName { get; set; }
        [JsonProperty("name")] public virtual string Name { get; set; }
        [JsonProperty("formattedName")] public virtual string FormattedName { get; set; }
        [JsonProperty("etag")] public virtual string ETag { get; set; }
    }
}
