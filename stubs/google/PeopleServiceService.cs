// Stand-in for the Google.Apis.PeopleService.v1 client package, which no package registry serves:
// the People API calls that ContactsSourceGoogle makes, written on the served Google.Apis package,
// which does the HTTP, the JSON and the errors (GoogleApiException). The base address comes from
// Initializer.BaseUri, else the environment variable GOOGLE_PEOPLE_API_URL, else Google's own.
using System;
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Google.Apis.PeopleService.v1.Data;

namespace Google.Apis.PeopleService.v1
{
    public class PeopleServiceService : BaseClientService
    {
        public const string BaseUriVariable = "GOOGLE_PEOPLE_API_URL";
        private const string DefaultBaseUri = "https://people.googleapis.com/";

        public PeopleServiceService(Initializer initializer) : base(initializer)
        {
            People = new PeopleResource(this);
            ContactGroups = new ContactGroupsResource(this);
        }

        public PeopleResource People { get; }

        public ContactGroupsResource ContactGroups { get; }

        public override string Name => "people";

        /// <summary>
        /// Unlike the client package, whose base address is BaseUriOverride or else Google's, this
        /// stub consults an environment variable between the two.
        /// </summary>
        public override string BaseUri => BaseUriOverride ?? Environment.GetEnvironmentVariable(BaseUriVariable) ?? DefaultBaseUri;

        public override string BasePath => "";

        public override IList<string> Features => new string[0];
    }

    /// <summary>
    /// Only the connections list and contact creation are offered here, while the client package's
    /// people resource has many more methods, such as Get.
    /// </summary>
    public class PeopleResource
    {
        private readonly IClientService _service;

        public PeopleResource(IClientService service)
        {
            _service = service;
            Connections = new ConnectionsResource(service);
        }

        public ConnectionsResource Connections { get; }

        public CreateContactRequest CreateContact(Person body)
        {
            return new CreateContactRequest(_service, body);
        }

        public class ConnectionsResource
        {
            private readonly IClientService _service;

            public ConnectionsResource(IClientService service)
            {
                _service = service;
            }

            public ListRequest List(string resourceName)
            {
                return new ListRequest(_service, resourceName);
            }

            /// <summary>
            /// Lists the connections of a person a page at a time; with a sync token, only what
            /// changed since it.
            /// </summary>
            public class ListRequest : ClientServiceRequest<ListConnectionsResponse>
            {
                public ListRequest(IClientService service, string resourceName) : base(service)
                {
                    ResourceName = resourceName;
                    InitParameters();
                }

                [RequestParameter("resourceName", RequestParameterType.Path)]
                public virtual string ResourceName { get; private set; }

                [RequestParameter("personFields", RequestParameterType.Query)]
                public virtual string PersonFields { get; set; }

                [RequestParameter("pageSize", RequestParameterType.Query)]
                public virtual int? PageSize { get; set; }

                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                [RequestParameter("syncToken", RequestParameterType.Query)]
                public virtual string SyncToken { get; set; }

                [RequestParameter("requestSyncToken", RequestParameterType.Query)]
                public virtual bool? RequestSyncToken { get; set; }

                public override string MethodName => "list";

                public override string HttpMethod => "GET";

                public override string RestPath => "v1/{+resourceName}/connections";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("resourceName", new Parameter { Name = "resourceName", IsRequired = true, ParameterType = "path" });
                    RequestParameters.Add("personFields", new Parameter { Name = "personFields", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("pageSize", new Parameter { Name = "pageSize", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("pageToken", new Parameter { Name = "pageToken", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("syncToken", new Parameter { Name = "syncToken", IsRequired = false, ParameterType = "query" });
                    RequestParameters.Add("requestSyncToken", new Parameter { Name = "requestSyncToken", IsRequired = false, ParameterType = "query" });
                }
            }
        }

        /// <summary>
        /// Creates a contact for the signed-in user.
        /// </summary>
        public class CreateContactRequest : ClientServiceRequest<Person>
        {
            /// <summary>
            /// This request registers no query parameters, so it cannot send personFields or
            /// sources, which the client package's CreateContactRequest accepts.
            /// </summary>
            public CreateContactRequest(IClientService service, Person body) : base(service)
            {
                Body = body;
                InitParameters();
            }

            private Person Body { get; }

            protected override object GetBody() => Body;

            public override string MethodName => "createContact";

            public override string HttpMethod => "POST";

            public override string RestPath => "v1/people:createContact";
        }
    }

    public class ContactGroupsResource
    {
        private readonly IClientService _service;

        public ContactGroupsResource(IClientService service)
        {
            _service = service;
        }

        public GetRequest Get(string resourceName)
        {
            return new GetRequest(_service, resourceName);
        }

        /// <summary>
        /// The client package's request also takes the query parameters maxMembers and groupFields,
        /// and neither exists here.
        /// </summary>
        public class GetRequest : ClientServiceRequest<ContactGroup>
        {
            public GetRequest(IClientService service, string resourceName) : base(service)
            {
                ResourceName = resourceName;
                InitParameters();
            }

            [RequestParameter("resourceName", RequestParameterType.Path)]
            public virtual string ResourceName { get; private set; }

            public override string MethodName => "get";

            public override string HttpMethod => "GET";

            public override string RestPath => "v1/{+resourceName}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("resourceName", new Parameter { Name = "resourceName", IsRequired = true, ParameterType = "path" });
            }
        }
    }
}
