/*
 * Defines the request and response bodies exchanged with a remote service, mapped to wire names
 * through DataContract and DataMember attributes from System.Runtime.Serialization.
 * GetRecordsResponse lets a derived response fill a list of concrete records while callers read it
 * through the matching interface. Date fields are kept once, as a LaxDate, and exposed twice: as a
 * DateTime property the serializer ignores, and as a private long property the serializer reads
 * and writes. Both properties convert through LaxDate, so a date set in either form is the one
 * that is sent and received.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
    /// <summary>
    /// Base for list responses. TClass is the concrete record type the serializer creates, and the
    /// constraints make it a reference type with a parameterless constructor that implements
    /// TInterface. Derived classes declare their own private DataMember property over
    /// RecordsInternal, which carries the list on the wire.
    /// </summary>
    [DataContract]
    abstract class GetRecordsResponse<TInterface, TClass> : BaseResponse, IRecordList<TInterface>
        where TClass : class, TInterface, new()
    {
        /// <summary>
        /// Holds the interface view and the concrete view of the same records. It must exist before
        /// Records or RecordsInternal is touched, so it is created both in the constructor and
        /// before deserialization.
        /// </summary>
        private ParentChildList<TInterface, TClass> _list;

        protected GetRecordsResponse()
        {
            Init();
        }

        [DataMember(Name="totalRowCount")]
        public long TotalRowCount { get; set; }

        /// <summary>
        /// Excluded from serialization so the records are written only once, through the derived
        /// class's concrete member.
        /// </summary>
        [IgnoreDataMember]
        public IList<TInterface> Records { get { return _list.Parent; } }

        /// <summary>
        /// Setting this replaces the Child list of _list. Deserialization does this through members
        /// such as RecordsSerializable.
        /// </summary>
        protected IList<TClass> RecordsInternal { get { return _list.Child; } set { _list.Child = value; } }

        /// <summary>
        /// Replaces _list with a new, empty instance. Calling it after records have been set
        /// discards them.
        /// </summary>
        private void Init()
        {
            _list = new ParentChildList<TInterface, TClass>();
        }

        /*
         * The serializer does not run constructors, so the list is created here before the records are filled in.
         */
        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }

    /// <summary>
    /// Connection settings for a softphone: a list of connection strings and a dialer number.
    /// </summary>
    [DataContract]
    class GetSoftphoneConnectionSettingsResponse : BaseResponse, ISoftphoneConnectionSettings
    {
        [DataMember(Name="connection")]
        public IList<string> Connection { get; set; }

        [DataMember(Name="dialerNumber")]
        public string DialerNumber { get; set; }

    }

    /// <summary>
    /// TokenExpires is kept as the raw string from the response and is not parsed into a date here.
    /// </summary>
    [DataContract]
    class LoginUserResponse : BaseResponse
    {
        [DataMember(Name="accessToken")]
        public string AccessToken { get; set; }

        [DataMember(Name="telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name = "serviceProvider")]
        public string ServiceProvider { get; set; }

        [DataMember(Name="tokenExpires")]
        public string TokenExpires { get; set; }
    }

    #region Request/Response classes

    /// <summary>
    /// Login body. The property Extended goes on the wire as rememberMe, so its wire name differs
    /// from its C# name.
    /// </summary>
    [DataContract]
    class LoginUserRequest : BaseRequest
    {
        [DataMember(Name="telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name="email")]
        public string Email { get; set; }

        [DataMember(Name="password")]
        public string Password { get; set; }

        [DataMember(Name="platform")]
        public string Platform { get; set; }

        [DataMember(Name="device")]
        public string Device { get; set; }

        [DataMember(Name="rememberMe")]
        public bool Extended { get; set; }

        [DataMember(Name="supportedMimeTypes")]
        public string SupportedMimeTypes { get; set; }

        [DataMember(Name="serviceProvider")]
        public string ServiceProvider { get; set; }
    }

    /// <summary>
    /// Adds only a constant platform member to the members it inherits from AuthenticatedRequest.
    /// </summary>
    [DataContract]
    class SetPsnTokenRequest : AuthenticatedRequest
    {
        /// <remarks>
        /// Always set to 'dummy'.
        /// </remarks>
        [DataMember(Name="platform")]
        public string Platform { get { return "dummy"; } }
    }

    /// <summary>
    /// Adds no members, so only what BaseResponse maps is read from this response.
    /// </summary>
    [DataContract]
    class SetPsnTokenResponse : BaseResponse
    {
    }

    #endregion

    /// <summary>
    /// Binds the records array to RecordsSerializable, which writes into RecordsInternal. The
    /// VoicemailRecord list then sits in the base class's ParentChildList, from which Records is
    /// drawn as IVoicemailRecord.
    /// </summary>
    [DataContract]
    class GetVoicemailRecordsResponse : GetRecordsResponse<IVoicemailRecord, VoicemailRecord>, IVoicemailRecords
    {
        /// <summary>
        /// Can stay private because DataContractSerializer reads and writes non-public members that
        /// are marked DataMember.
        /// </summary>
        [DataMember(Name="records")]
        private IList<VoicemailRecord> RecordsSerializable { get { return RecordsInternal; } set { RecordsInternal = value; } }
    }

    /// <summary>
    /// Both SinceDate and SinceDateSerializable read and write _sinceDate through nullable LaxDate
    /// conversions. A null date stays null in both forms, and a DateTime set by the caller is what
    /// goes out as the long sinceDate.
    /// </summary>
    [DataContract]
    class GetVoicemailRecordsRequest : AuthenticatedRequest
    {
        private LaxDate? _sinceDate = null;

        [DataMember(Name = "newOnly")]
        public bool NewOnly { get; set; }

        [IgnoreDataMember]
        public DateTime? SinceDate { get { return _sinceDate; } set { _sinceDate = value; } }

        [DataMember(Name = "sinceDate")]
        private long? SinceDateSerializable { get { return _sinceDate; } set { _sinceDate = value; } }

        /// <summary>
        /// Page and PageSize are nullable, so they stay null unless the caller sets them.
        /// </summary>
        [DataMember(Name = "page")]
        public int? Page { get; set; }

        [DataMember(Name = "pageSize")]
        public int? PageSize { get; set; }
    }

    [DataContract]
    class SetVoicemailOldRequest : AuthenticatedRequest
    {
        [DataMember(Name="voicemailId")]
        public long VoicemailId { get; set; }
    }

    /// <summary>
    /// Order puts type before status in the serialized output.
    /// </summary>
    [DataContract]
    class GreetingUploadStatus : IGreetingUploadStatus
    {
        [DataMember(Name = "type", Order = 0)]
        public string Type { get; set; }

        [DataMember(Name = "status", Order = 1)]
        public int Status { get; set; }
    }

    /// <summary>
    /// Sends the caller's GreetingEntry sequence as is. It is not copied or checked here.
    /// </summary>
    [DataContract]
    class SetGreetingsRequest : AuthenticatedRequest
    {
        [DataMember(Name = "greetings")]
        public IEnumerable<GreetingEntry> Greetings { get; set; }
    }

    /// <summary>
    /// To carries every recipient in one request. Attachment travels as a string next to its
    /// FileName and MimeType.
    /// </summary>
    [DataContract]
    class SendMessageRequest : AuthenticatedRequest
    {
        [DataMember(Name = "to")]
        public IEnumerable<string> To { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }

        [DataMember(Name = "subject")]
        public string Subject { get; set; }

        [DataMember(Name = "attachment")]
        public string Attachment { get; set; }

        [DataMember(Name = "fileName")]
        public string FileName { get; set; }

        [DataMember(Name = "mimeType")]
        public string MimeType { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
    }

    /// <summary>
    /// Pairs a recipient number with the LaxResponseCode the service returned for it.
    /// </summary>
    [DataContract]
    class SendMessageResult : ISendMessageResult
    {
        [DataMember(Name = "to")]
        public string To { get; set; }

        [DataMember(Name = "code")]
        public LaxResponseCode Code { get; set; }
    }

    /// <summary>
    /// Marks several messages as old in one call, by id, for the given PhoneNumber.
    /// </summary>
    [DataContract]
    class SetMessagesOldRequest : AuthenticatedRequest
    {
        [DataMember(Name = "messageIds")]
        public IEnumerable<long> MessageIds { get; set; }

        [DataMember(Name = "phoneNumber")]
        public string PhoneNumber { get; set; }
    }

    [DataContract]
    class SetForwardingNumberRequest : AuthenticatedRequest
    {
        [DataMember(Name = "forwardingNumber")]
        public string ForwardingNumber { get; set; }
    }

    [DataContract]
    class SetDoNotDisturbRequest : AuthenticatedRequest
    {
        [DataMember(Name = "enabled")]
        public bool Enabled { get; set; }
    }

    [DataContract]
    class GetUserProfileResponse : BaseResponse
    {
        [DataMember(Name = "profile")]
        public Profile Profile { get; set; }
    }

    [DataContract]
    class SetUserInfoRequest : AuthenticatedRequest
    {
        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "profile")]
        public Profile Profile { get; set; }
    }

    /// <summary>
    /// TelephoneNumber goes on the wire as lineTelephoneNumber, and the current Password is sent
    /// next to NewPassword.
    /// </summary>
    [DataContract]
    class SetUserPasswordRequest : AuthenticatedRequest
    {
        [DataMember(Name = "lineTelephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name = "password")]
        public string Password { get; set; }

        [DataMember(Name = "newPassword")]
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// All three members share Order = 1. DataContractSerializer breaks ties alphabetically, so
    /// they are written as cnam, id, number.
    /// </summary>
    [DataContract]
    class Participant : IParticipant
    {
        [DataMember(Name = "id", Order = 1)]
        public long Id { get; set; }

        [DataMember(Name = "number", Order = 1)]
        public string Number { get; set; }

        [DataMember(Name = "cnam", Order = 1)]
        public string Cnam { get; set; }
    }

    [DataContract]
    class PlanInformation : IPlanInformation
    {
        [DataMember(Name = "product")]
        public string Product { get; set; }

        [DataMember(Name = "planType")]
        public string PlanType { get; set; }

        [DataMember(Name = "planDescription")]
        public string PlanDescription { get; set; }
    }

    /// <summary>
    /// _invoiceDate is not nullable, so an unset invoice date is default(LaxDate) rather than null.
    /// InvoiceDateSerializable sits at Order 2, between invoiceNumber and amount.
    /// </summary>
    [DataContract]
    class InvoiceSummary : IInvoiceSummary
    {
        private LaxDate _invoiceDate;

        [DataMember(Name = "id", Order = 0)]
        public string Id { get; set; }

        [DataMember(Name = "invoiceNumber", Order = 1)]
        public string InvoiceNumber { get; set; }

        [IgnoreDataMember]
        public DateTime InvoiceDate { get { return _invoiceDate; } set { _invoiceDate = value; } }

        [DataMember(Name = "invoiceDate", Order = 2)]
        private long InvoiceDateSerializable { get { return _invoiceDate; } set { _invoiceDate = value; } }

        [DataMember(Name = "amount", Order = 3)]
        public decimal Amount { get; set; }

        [DataMember(Name = "balance", Order = 4)]
        public decimal Balance { get; set; }

        [DataMember(Name = "status", Order = 5)]
        public string Status { get; set;}
    }

    /// <summary>
    /// Each of the two nullable dates has its own backing LaxDate and its own pair of properties.
    /// Either date can be missing without affecting the other.
    /// </summary>
    [DataContract]
    class PortInfo : IPortInfo
    {
        private LaxDate? _requestDate = null;
        private LaxDate? _commitDate = null;

        [DataMember(Name="telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name="status")]
        public string Status { get; set; }

        [IgnoreDataMember]
        public DateTime? RequestDate { get { return _requestDate; } set { _requestDate = value; } }

        [IgnoreDataMember]
        public DateTime? CommitDate { get { return _commitDate; } set { _commitDate = value; } }

        [DataMember(Name = "requestDate")]
        private long? RequestDateSerializable { get { return _requestDate; } set { _requestDate = value; } }
        
        [DataMember(Name = "commitDate")]
        private long? CommitDateSerializable { get { return _commitDate; } set { _commitDate = value; } }
    }

    /// <summary>
    /// The Order values run from 0 to 13 with updateDate last. The discount members are nullable,
    /// so an offer with no discount leaves them null instead of zero.
    /// </summary>
    [DataContract]
    class Product : IProduct
    {
        private LaxDate? _updateDate = null;

        [DataMember(Name="promotionId", Order = 0)]
        public long PromotionId { get; set; }

        [DataMember(Name="name", Order = 1)]
        public string Name { get; set; }

        [DataMember(Name="code", Order = 2)]
        public string Code { get; set; }

        [DataMember(Name="period", Order = 3)]
        public int Period { get; set; }

        [DataMember(Name="periodUnits", Order = 4)]
        public int PeriodUnits { get; set; }

        [DataMember(Name="price", Order = 5)]
        public decimal Price { get; set; }

        [DataMember(Name="currency", Order = 6)]
        public string Currency { get; set; }

        [DataMember(Name="discountAmount", Order = 7)]
        public int? DiscountAmount { get; set; }

        [DataMember(Name="discountPercent", Order = 8)]
        public decimal? DiscountPercent { get; set; }

        [DataMember(Name="discountTime", Order = 9)]
        public int? DiscountTime { get; set; }

        [DataMember(Name = "discountCode", Order = 10)]
        public string DiscountCode { get; set; }

        [DataMember(Name="enterCopy", Order = 11)]
        public string EnterCopy { get; set; }

        [DataMember(Name="exitCopy", Order = 12)]
        public string ExitCopy { get; set; }


        [IgnoreDataMember]
        public DateTime? UpdateDate { get { return _updateDate; } set { _updateDate = value; } }

        [DataMember(Name="updateDate", Order = 13)]
        private long? UpdateDateSerializable { get { return _updateDate; } set { _updateDate = value; } }
    }

    /// <summary>
    /// Carries an OAuth client id and token for Google to the service.
    /// </summary>
    [DataContract]
    class SetGoogleRefreshTokenRequest : AuthenticatedRequest
    {
        [DataMember(Name="clientId")]
        public string ClientId { get; set; }

        [DataMember(Name="token")]
        public string Token { get; set; }
    }

    #region Internal classes

    /// <summary>
    /// Declares no parameterless constructor. Deserialization still works because the serializer
    /// creates the object without running a constructor.
    /// </summary>
    [DataContract]
    class Profile : IProfile
    {
        /// <summary>
        /// Copies the ten IProfile members, so any IProfile implementation can become the concrete
        /// Profile that SetUserInfoRequest serializes. A null argument throws
        /// NullReferenceException at the first member read.
        /// </summary>
        public Profile(IProfile profile)
        {
            this.TelephoneNumber = profile.TelephoneNumber;
            this.FirstName = profile.FirstName;
            this.LastName = profile.LastName;
            this.Email = profile.Email;
            this.EmailVerified = profile.EmailVerified;
            this.MobilePhone = profile.MobilePhone;
            this.City = profile.City;
            this.State = profile.State;
            this.Country = profile.Country;
            this.Company = profile.Company;
        }

        [DataMember(Name="telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name="firstName")]
        public string FirstName { get; set; }

        [DataMember(Name="lastName")]
        public string LastName { get; set; }

        [DataMember(Name="email")]
        public string Email { get; set; }

        [DataMember(Name="emailVerified")]
        public bool EmailVerified { get; set; }

        [DataMember(Name="mobilePhone")]
        public string MobilePhone { get; set; }

        [DataMember(Name="city")]
        public string City { get; set; }

        [DataMember(Name="state")]
        public string State { get; set; }

        [DataMember(Name="country")]
        public string Country { get; set; }

        [DataMember(Name="company")]
        public string Company { get; set; }
    }

    #endregion
}
