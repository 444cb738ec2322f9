using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using Sfo.Api;

namespace Pritenex
{
	using Internal;

	/// <summary>
	/// Lax web service client.
	/// Coordinate the data and call the appropriate lax service.
	/// </summary>
	public sealed class LaxClient : WebServiceClientBase<LaxClient>
	{
		#region Constants

		/// <summary>
		/// Lax default service API version.
		/// </summary>
		public const int DefaultApiVersion = 7;

		/// <summary>
		/// internal static constant
		/// </summary>
		public const string DefaultPlatform = ".Net";

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string ClientName = "LAX";

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string AccessTokenParam = "t";

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string PhoneNumberParam = "a";

		/// <summary>
		/// internal static constant
		/// </summary>
		private const int MaxDeviceLength = 500;

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SupportedMimeTypes = "image/jpeg,image/png,image/gif,image/bmp,audio/mpeg,audio/aac,video/mp4";

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string CancelCallBackMethod = "cancelCallBack";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string CheckVersionMethod = "checkVersion";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string CreateConferenceMethod = "createConference";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string DeleteCallRecordsMethod = "deleteCallRecords";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string DeleteContactsMethod = "deleteContacts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string DeleteMessagesMethod = "deleteMessages";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string DeleteVoicemailsMethod = "deleteVoicemails";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string DropFromConferenceMethod = "dropFromConference";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string FilterLine2ContactsMethod = "filterLine2Contacts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetAllActivityMethod = "getAllActivity";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetCallRecordsMethod = "getCallRecords";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetCallBackMethod = "getCallBack";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetConferenceStateMethod = "getConferenceState";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetContactsMethod = "getContacts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetDialThroughNumberMethod = "getDialThroughNumber";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetMessagesMethod = "getMessages";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetMessagesMethod2 = "getMessages2";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetMessageThreadMethod = "getMessageThread";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetSoftphoneConnectionSettingsMethod = "getSoftphoneConnectionSettings";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetUserInfoMethod = "getUserInfo";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetUserProfileMethod = "getUserProfile";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetVoicemailRecordsMethod = "getVoicemailRecords";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string LoginUserMethod = "loginUser";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string RegisterReceiptMethod = "registerReceipt";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SendMessageMethod = "sendMessage";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetContactsMethod = "setContacts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetForwardingNumberMethod = "setForwardingNumber";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetUserInfoMethod = "setUserInfo";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetUserPasswordMethod = "setUserPassword";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetVoicemailOldMethod = "setVoicemailOld";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetMessagesOldMethod = "setMessagesOld";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string UploadContactsMethod = "uploadContacts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetDoNotDisturbMethod = "getDoNotDisturb";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetDoNotDisturbMethod = "setDoNotDisturb";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetGoogleRefreshTokenMethod = "getGoogleRefreshToken";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetGoogleRefreshTokenMethod = "setGoogleRefreshToken";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetBillingHistoryMethod = "getBillingHistory";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetGreetingsMethod = "getGreetings";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetGreetingsMethod = "setGreetings";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetBillingServiceStatusMethod = "getBillingServiceStatus";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string BlockNumberMethod = "blockNumber";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetProductsMethod = "getProducts";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string AddCallDeviceMethod = "addCallDevice";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string GetE911StatusMethod = "getE911Status";
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string SetPsnTokenMethod = "setPsnToken";
		
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string ExchangeGoogleCodeForTokenMethod = "exchangeGoogleCodeForToken";
		
		/// <summary>
		/// internal static constant
		/// </summary>
		private const string RefreshGoogleTokenMethod = "refreshGoogleToken";
		

		/// <summary>
		/// internal static constant
		/// </summary>
		private const string TraceLaxErrorFormat = "LAX Error Response. Code: {0} Message: {1}";
		#endregion

		#region Instance Fields

		/// <summary>
		/// The Lax api key is passed with every request to allow anonymous api
		/// calls (like site search or check for software updates).
		/// </summary>
		private string _apiKey;

		/// <summary>
		/// Lax api version.
		/// </summary>
		private int _apiVersion;

		/// <summary>
		/// internal field representing the application version.
		/// Defaults to 3.6.
		/// </summary>
		private string _appVersion = "3.6";

		/// <summary>
		/// The access token sent with authenticated calls.
		/// </summary>
		private string _accessToken;

		/// <summary>
		/// The currently logged in (primary) number.
		/// </summary>
		private string _line2Number;


		private string _tokenExpires;

		#endregion

		#region Instance Properties

		/// <summary>
		/// The access token of the current session.
		/// </summary>
		public string AccessToken
		{
			get { return _accessToken; }
		}

		public string TokenExpires
		{
			get { return _tokenExpires; }
		}
		#endregion

		#region Instance Constructor

		/// <summary>
		/// Initializes a client instance with a uri and api key.
		/// </summary>
		/// <param name="uri">The services api base uri.</param>
		/// <param name="apiKey">The api key issued by Pritenex.</param>
		public LaxClient(Uri uri, string apiKey)
			:
			base(ClientName, uri)
		{
			_apiKey = apiKey;
			_apiVersion = DefaultApiVersion;
			// Each client starts without a session of its own; other clients keep theirs.
			_accessToken = null;
		}

		#endregion

		#region Instance Methods

		#region Client Application Methods

		/// <summary>
		/// Returns the install id of the current device.
		/// </summary>
		/// <returns>The install id.</returns>
		public static string GetInstallId()
		{
			// The install id comes from DeviceInfo and is returned as its string form.
			return DeviceInfo.GetInstallId().ToString();
		}

		/// <summary>
		/// Check for the latest version of the application.
		/// </summary>
		/// <param name="appFamily">Name of the application (ie. iPhone app = "Line2").</param>
		/// <param name="currentVersion">The current versin of the application.</param>
		/// <returns>Version information.</returns>
		public IVersionInformation CheckVersion(string appFamily, string currentVersion)
		{
			CheckVersionRequest request = NewRequest<CheckVersionRequest>();
			request.AppFamily = appFamily;
			request.CurrentVersion = currentVersion;
			CheckVersionResponse response = CallMethod<CheckVersionResponse>(CheckVersionMethod,
																			 request,
																			 skipSuccessCheck: true);
			// skipSuccessCheck lets the update codes through as normal results. Any other code,
			// including errors, still throws here.
			switch (response.LaxResponseCode)
			{
				case LaxResponseCode.Success:
				case LaxResponseCode.OptionalUpdate:
				case LaxResponseCode.MandatoryUpdate:
					// We only need to throw an exception when there is *no* version information.
					break;
				default:
					throw new LaxException(response);
			}
			return response;
		}

		public IProducts GetProducts()
		{
			BaseRequest request = NewRequest<BaseRequest>();
			return CallMethod<GetProductsResponse>(GetProductsMethod, request);
		}

		#endregion

		#region User Management Methods

		/// <summary>
		/// Determines if the current instance is logged in. 
		/// </summary>
		/// <returns>Truth.</returns>
		public bool IsLoggedIn()
		{
			// An empty token counts the same as no token.
			return !String.IsNullOrEmpty(_accessToken);
		}

		/// <summary>
		/// Creates an access token for additional authenticated methods.
		/// </summary>
		/// <param name="emailOrNumber">A user's registered email address or phone number.</param>
		/// <param name="password">A user's password.</param>
		/// <param name="device">The name of the device making the call.</param>
		///  <param name="supportedMimeTypes">The MMS mime types supported by the device.</param>
		/// <returns>The user's phone number.</returns>
		public string LoginUser(string emailOrNumber, string password, string device, string supportedMimeTypes)
		{
			// Empty and null input both throw NullReferenceException before any request is sent.
			if (String.IsNullOrEmpty(emailOrNumber))
			{
				throw new NullReferenceException("Missing require email or phone number.");
			}
			if (String.IsNullOrEmpty(password))
			{
				throw new NullReferenceException("Missing required password.");
			}
			LoginUserRequest request = NewRequest<LoginUserRequest>();
			// Allow logins with either email or number.
			if (emailOrNumber.IndexOf('@') < 0) // Probably not the best way to check for an email address.
			{
				request.TelephoneNumber = emailOrNumber;
			}
			else
			{
				request.Email = emailOrNumber;
			}
			request.Password = password;
			request.Platform = DefaultPlatform;
			request.Device = GetDeviceInfo(device);
			// Extended is always sent as false from this client.
			request.Extended = false;
			request.SupportedMimeTypes = supportedMimeTypes;
			// The service provider is sent as a fixed value on every login.
			request.ServiceProvider = "300"; // supported CDR provider
			var response = CallMethod<LoginUserResponse>(LoginUserMethod, request);
			// The session fields are written only after CallMethod returns. A failed login throws
			// first and leaves any earlier token, number and expiry in place.
			_accessToken = response.AccessToken;
			// This number is the default line for the GetCallRecords overloads that take no
			// number.
			_line2Number = response.TelephoneNumber;
			_tokenExpires = response.TokenExpires;
			return response.TelephoneNumber;
		}

		/// <summary>
		/// Register the PSN token for push notifications.
		/// </summary>
		public void SetPsnToken()
		{
			SetPsnTokenRequest request = NewRequest<SetPsnTokenRequest>();
			CallMethod<SetPsnTokenResponse>(SetPsnTokenMethod, request);
		}

		/// <summary>
		/// Sets a new password for the current user. Only email logged in users can call this method.
		/// </summary>
		/// <param name="lineTelephoneNumber">The Line 2 tn to change the password for - pass null to change across all lines.</param>
		/// <param name="password">The user's current password.</param>
		/// <param name="newPassword">The new password.</param>
		public void SetUserPassword(string lineTelephoneNumber, string password, string newPassword)
		{
			// The new password is checked first, so when both are empty, the new-password message
			// is the one raised.
			if (String.IsNullOrEmpty(newPassword))
			{
				throw new NullReferenceException("Missing require new password.");
			}
			if (String.IsNullOrEmpty(password))
			{
				throw new NullReferenceException("Missing required existing password.");
			}
			SetUserPasswordRequest request = NewRequest<SetUserPasswordRequest>();
			request.Password = password;
			request.NewPassword = newPassword;
			request.TelephoneNumber = lineTelephoneNumber;
			CallMethod<BaseResponse>(SetUserPasswordMethod, request);
		}


		/// <summary>
		/// Returns all connection settings for Pjsip/ Asterix configuration.
		/// </summary>
		/// <returns></returns>
		public ISoftphoneConnectionSettings GetSoftphoneConnectionSettings()
		{
			AuthenticatedRequest request = NewRequest<AuthenticatedRequest>();
			return CallMethod<GetSoftphoneConnectionSettingsResponse>(GetSoftphoneConnectionSettingsMethod, request);
		}

		#endregion

		#region Device Management Methods

		/// <summary>
		/// Sets the provided required forwarding number to a provided phone number. Can be any
		/// phone number.
		/// </summary>
		/// <param name="forwardingNumber">the phone number to forward to.</param>
		public void SetForwardingNumber(string forwardingNumber)
		{
			SetForwardingNumberRequest request = NewRequest<SetForwardingNumberRequest>();
			request.ForwardingNumber = forwardingNumber;
			CallMethod<BaseResponse>(SetForwardingNumberMethod, request);
		}

		#endregion

		#region Account Management Methods

		/// <summary>
		/// Returns information about the current user.
		/// </summary>
		/// <returns>The user's information.</returns>
		public IUserInformation GetUserInfo()
		{
			AuthenticatedRequest request = NewRequest<AuthenticatedRequest>();
			return CallMethod<GetUserInfoResponse>(GetUserInfoMethod, request);
		}

		/// <summary>
		/// Returns user profile from the platform's Lax Storage.
		/// </summary>
		/// <returns>User profile.</returns>
		public IProfile GetUserProfile()
		{
			AuthenticatedRequest request = NewRequest<AuthenticatedRequest>();
			// Only the Profile part of the response is returned. Other response fields are
			// dropped.
			return CallMethod<GetUserProfileResponse>(GetUserProfileMethod, request).Profile;
		}

		/// <summary>
		/// Sets user's account info.
		/// </summary>
		/// <param name="password">A user's password.</param>
		/// <param name="profile">The profile fields you wish to change.</param>
		public void SetUserInfo(string password, ProfileChanges profile)
		{
			SetUserInfoRequest request = NewRequest<SetUserInfoRequest>();
			request.Password = password;
			// The changes are wrapped in a new Profile before sending. The caller's ProfileChanges
			// object is not attached to the request directly.
			request.Profile = new Profile(profile);
			CallMethod<BaseResponse>(SetUserInfoMethod, request);
		}

		/// <summary>
		/// Get the DND status of the user's account.
		/// </summary>
		public bool GetDnd()
		{
			AuthenticatedRequest request = NewRequest<AuthenticatedRequest>();
			return CallMethod<GetDoNotDisturbResponse>(GetDoNotDisturbMethod, request).Enabled;
		}

		/// <summary>
		/// Notify the service that the user's account has DND status.
		/// </summary>
		/// <param name="dnd">DND enabled or disabled.</param>
		public void SetDnd(bool dnd)
		{
			SetDoNotDisturbRequest request = NewRequest<SetDoNotDisturbRequest>();
			request.Enabled = dnd;
			CallMethod<BaseResponse>(SetDoNotDisturbMethod, request);
		}

		#endregion

		#region Call Management Methods

		/// <summary>
		/// Returns all CDR records, in descending order on the starttime, from a specific date.
		/// </summary>
		/// <param name="sinceDate">Date from which to return records.</param>
		/// <returns>CDR records for the date range.</returns>
		public ICallRecords GetCallRecords(DateTime sinceDate)
		{
			// _line2Number is set only by LoginUser. Before a login this passes a null number.
			return GetCallRecords(_line2Number, sinceDate, null, String.Empty, null, null);
		}

		/// <summary>
		/// Returns all CDR records, in descending order on the starttime, for a specific page.
		/// </summary>
		/// <param name="page">The page to return.</param>
		/// <param name="pageSize">The number of records per page.</param>
		/// <returns>CDR records for the page and page size.</returns>
		public ICallRecords GetCallRecords(int page, int pageSize)
		{
			// An empty type string is passed, not null, in both convenience overloads.
			return GetCallRecords(_line2Number, null, null, String.Empty, page, pageSize);
		}

		/// <summary>
		/// Returns call records that have been placed or received this number. 
		/// <param name="type">the type of call to filter for (inbound, outbound, toll).</param>
		/// </summary>
		public ICallRecords GetCallRecords(string number, DateTime? sinceDate, DateTime? toDate, string type, int? page, int? pageSize)
		{
			GetCallRecordsRequest request = NewRequest<GetCallRecordsRequest>();
			request.Number = number;
			request.SinceDate = sinceDate;
			request.ToDate = toDate;
			request.Type = type;
			request.Page = page;
			request.PageSize = pageSize;
			return CallMethod<GetCallRecordsResponse>(GetCallRecordsMethod, request);
		}

		/// <summary>
		/// Delete call records from the store.
		/// </summary>
		public void DeleteCallRecords(IEnumerable<long> records)
		{
			DeleteCallRecordsRequest request = NewRequest<DeleteCallRecordsRequest>();
			request.Records = records;
			CallMethod<BaseResponse>(DeleteCallRecordsMethod, request);
		}

		/// <summary>
		/// Returns combination of all comms records (voicemails, callrecords & messages) between two given dates. If no dates are given
		/// then it returns 24 hours worth of information. The date range cannot be greater than 31 days.
		/// </summary>
		/// <param name="sinceDate">The date from which to return records.</param>
		/// <param name="toDate">The date until records will be returned.</param>
		/// <returns>Combined call, voicemail, and message information.</returns>
		public IAllActivity GetAllActivity(DateTime sinceDate, DateTime toDate)
		{
			GetAllActivityRequest request = NewRequest<GetAllActivityRequest>();
			request.SinceDate = sinceDate;
			request.ToDate = toDate;
			// As with messages, the class-wide mime list is sent, not the one passed to LoginUser.
			request.SupportedMimeTypes = SupportedMimeTypes;
			return CallMethod<GetAllActivityResponse>(GetAllActivityMethod, request);
		}

		/// <summary>
		/// Add device to the On Call Device Service.
		/// </summary>
		/// <param name="cdr">CDR information.</param>
		public void AddCallDeviceRecords(OnCallInfoChanges cdr)
		{
			AddCallDeviceRequest request = NewRequest<AddCallDeviceRequest>();
			request.CopyData(cdr);
			CallMethod<BaseResponse>(AddCallDeviceMethod, request);
		}

		#endregion

		#region VoiceMail Methods

		/// <summary>
		/// Returns voicemail records, in descending order on the starttime, from a specific date.
		/// </summary>
		/// <param name="sinceDate">The date since which to return records.</param>
		/// <returns>Information about the voicemail records.</returns>
		public IVoicemailRecords GetVoicemailRecords(DateTime sinceDate)
		{
			return GetVoicemailRecords(sinceDate, false, null, null);
		}

		/// <summary>
		/// Returns voicemail records, in descending order on the starttime, for a specific page.
		/// </summary>
		/// <param name="page">The page to return.</param>
		/// <param name="pageSize">The number of records per page.</param>
		/// <returns>Information about the voicemail records.</returns>
		public IVoicemailRecords GetVoicemailRecords(int page, int pageSize)
		{
			return GetVoicemailRecords(null, false, page, pageSize);
		}

		/// <summary>
		/// Returns voicemail records, in descending order on the starttime, from a specific date.
		/// </summary>
		/// <param name="sinceDate"></param>
		/// <param name="newOnly">whether to return only unlistened to or new voicemails</param>
		/// <param name="page"></param>
		/// <param name="pageSize"></param>
		/// <returns>Information about the voicemail records.</returns>
		public IVoicemailRecords GetVoicemailRecords(DateTime? sinceDate, bool newOnly, int? page, int? pageSize)
		{
			GetVoicemailRecordsRequest request = NewRequest<GetVoicemailRecordsRequest>();
			request.SinceDate = sinceDate;
			request.NewOnly = newOnly;
			request.Page = page;
			request.PageSize = pageSize;
			return CallMethod<GetVoicemailRecordsResponse>(GetVoicemailRecordsMethod, request);
		}

		/// <summary>
		/// Deletes one or more voicemails from the database by voicemail id.
		/// </summary>
		/// <param name="voicemailIds">A list of voicemail ids.</param>
		public void DeleteVoicemails(IEnumerable<long> voicemailIds)
		{
			DeleteVoicemailsRequest request = NewRequest<DeleteVoicemailsRequest>();
			request.VoicemailIds = voicemailIds;
			CallMethod<BaseResponse>(DeleteVoicemailsMethod, request);
		}

		/// <summary>
		/// Updates the voicemail as old (listened to).
		/// </summary>
		/// <param name="voicemailId">The unique id of the voicemail.</param>
		public void SetVoicemailOld(long voicemailId)
		{
			SetVoicemailOldRequest request = NewRequest<SetVoicemailOldRequest>();
			request.VoicemailId = voicemailId;
			CallMethod<BaseResponse>(SetVoicemailOldMethod, request);
		}

		#endregion

		#region Greeting Methods

		/// <summary>
		/// Returns array of existing voicemail greetings.
		/// </summary>
		public IGreetings GetGreetings()
		{
			AuthenticatedRequest request = NewRequest<AuthenticatedRequest>();
			return CallMethod<GetGreetingsResponse>(GetGreetingsMethod, request);
		}

		/// <summary>
		/// Updates the voicemail greeting for the account.
		/// </summary>
		/// <param name="greetings">An array of objects including greetings name and upload URLs.</param>
		/// <returns>A list of upload URL's for the updated greetings to be uploaded.</returns>
		public IGreetingsUploadResult SetGreetings(IEnumerable<GreetingEntry> greetings)
		{
			SetGreetingsRequest request = NewRequest<SetGreetingsRequest>();
			request.Greetings = greetings;
			return CallMethod<SetGreetingsResponse>(SetGreetingsMethod, request);
		}

		#endregion

		#region Contact Management Methods

		/// <summary>
		/// Take a list of phone numbers and return that list with only those numbers whose 
		/// associated number has Line2 active.
		/// </summary>
		/// <param name="numbers"></param>
		/// <returns></returns>
		public IPhoneNumbers FilterLine2Contacts(IEnumerable<string> numbers)
		{
			FilterLine2ContactsRequest request = NewRequest<FilterLine2ContactsRequest>();
			request.Numbers = numbers;
			return CallMethod<FilterLine2ContactsResponse>(FilterLine2ContactsMethod, request);
		}

		/// <summary>
		/// Retrieves existing contacts for the current account.
		/// </summary>
		/// <param name="type">Return contacts of the specified type.</param>
		/// <param name="search">Return contacts with first, last, or phone number containing the search string.</param>
		/// <returns>User defined contacts.</returns>
		public IContacts GetContacts(ContactSearch.Type type = ContactSearch.Type.All, string search = null, ContactSearch.Mode searchMode = ContactSearch.Mode.Exact)
		{
			GetContactsRequest request = NewRequest<GetContactsRequest>();
			request.Type = type;
			request.Search = search;
			request.SearchMode = searchMode;
			return CallMethod<ContactsResponse>(GetContactsMethod, request);
		}

		/// <summary>
		/// Upload existing contacts for the current account.
		/// </summary>
		/// <param name="contacts">The contacts to upload.</param>
		public void UploadContacts(IEnumerable<ContactEntry> contacts)
		{
			ContactsRequest request = NewRequest<ContactsRequest>();
			request.Line2Contacts = contacts;
			CallMethod<BaseResponse>(UploadContactsMethod, request);
		}

		/// <summary>
		/// Sets contacts for the current user. Any existing contacts are rewritten.
		/// </summary>
		/// <param name="contacts">An array of contacts including: FirstName, LastName and PhoneNumber.</param>
		public IContacts SetContacts(IEnumerable<ContactEntry> contacts)
		{
			ContactsRequest request = NewRequest<ContactsRequest>();
			request.Line2Contacts = contacts;
			return CallMethod<ContactsResponse>(SetContactsMethod, request);
		}

		/// <summary>
		/// Deletes one or more contacts from the user account.
		/// </summary>
		/// <param name="ids">An array of contact ids.</param>
		public void DeleteContacts(IEnumerable<long> ids)
		{
			DeleteContactsRequest request = NewRequest<DeleteContactsRequest>();
			request.Ids = ids;
			CallMethod<BaseResponse>(DeleteContactsMethod, request);
		}

		/// <summary>
		/// Block or unblock the number in the current user's list of blocked numbers.
		/// </summary>
		/// <param name="number">Phone number.</param>
		/// <param name="isBlocked">Blocked is true, Unblocked is false.</param>
		public void BlockNumber(string number, bool isBlocked = true)
		{
			// Both null and empty numbers throw ArgumentNullException before a request is built.
			if (String.IsNullOrEmpty(number))
			{
				throw new ArgumentNullException("number");
			}
			BlockNumberRequest request = NewRequest<BlockNumberRequest>();
			request.Number = number;
			request.IsBlocked = isBlocked;
			CallMethod<BaseResponse>(BlockNumberMethod, request);
		}

		/// <summary>
		/// Exchange code for the initial token (used to get a refresh token)
		/// </summary>
		/// <param name="authorizationCode">The authorization code.</param>
		/// <param name="codeVerifier">The code verifier.</param>
		/// <param name="redirectURI">The redirect uri.</param>
		public void ExchangeGoogleCodeForAccessToken(string authorizationCode, string codeVerifier, string redirectURI, out string accessToken, out string refreshToken, out int expiresIn)
		{
			// All three values are required. An empty one throws ArgumentException before any
			// network call.
			if (String.IsNullOrEmpty(authorizationCode))
			{
				throw new ArgumentException("Missing parameter 'authorizationCode'.");
			}
			if (String.IsNullOrEmpty(codeVerifier))
			{
				throw new ArgumentException("Missing parameter 'codeVerifier'.");
			}
			if (String.IsNullOrEmpty(redirectURI))
			{
				throw new ArgumentException("Missing parameter 'redirectURI'.");
			}
			var request = NewRequest<ExchangeGoogleCodeForTokenRequest>();
			request.AuthorizationCode = authorizationCode;
			request.CodeVerifier = codeVerifier;
			request.RedirectURI = redirectURI;
			ExchangeGoogleCodeForTokenResponse response = CallMethod<ExchangeGoogleCodeForTokenResponse>(ExchangeGoogleCodeForTokenMethod, request);
			accessToken = response.AccessToken;
			refreshToken = response.RefreshToken;
			expiresIn = response.ExpiresIn;
		}

		/// <summary>
		/// Force refresh an existing refresh token
		/// </summary>
		/// <param name="refreshToken">The refresh token.</param>
		public (string accessToken, int expiration) RefreshGoogleContactsAccessToken(string refreshToken)
		{
			if (String.IsNullOrEmpty(refreshToken))
			{
				throw new ArgumentException("Missing parameter 'refreshToken'.");
			}
			var request = NewRequest<RefreshGoogleTokenRequest>();
			request.RefreshToken = refreshToken;
			// The refresh call reads the same response type as the code exchange, so both return
			// AccessToken and ExpiresIn.
			ExchangeGoogleCodeForTokenResponse response = CallMethod<ExchangeGoogleCodeForTokenResponse>(RefreshGoogleTokenMethod, request);
			return (response.AccessToken, response.ExpiresIn);
		}


		#endregion

		#region Billing Methods

		/// <summary>
		/// Billing history data
		/// </summary>
		/// <param name="sinceDate">Date from which to return history.</param>
		/// <param name="toDate">Date to which to return history.</param>
		/// <param name="maxCount">Maximum number of history records to return.</param>
		/// <param name="anyStatus">Do not filter by 'PAID' status and return all history.</param>
		/// <returns>Billing histroy.</returns>
		public IBillingHistory GetBillingHistory(DateTime? sinceDate = null, DateTime? toDate = null, int? maxCount = null, bool anyStatus = false)
		{
			GetBillingHistoryRequest request = NewRequest<GetBillingHistoryRequest>();
			request.SinceDate = sinceDate;
			request.ToDate = toDate;
			request.MaxCount = maxCount;
			// AnyStatus is assigned only when true, so a false argument leaves the request's
			// default value untouched.
			if (anyStatus)
			{
				request.AnyStatus = true;
			}
			return CallMethod<GetBillingHistoryResponse>(GetBillingHistoryMethod, request);
		}

		#endregion

		#region Message Methods

		/// <summary>
		/// Gets one or more messages (SMS or MMS) from the service where the ID is greater 
		/// than the provided value. It will return a maximum of 500 messages. The method 
		/// has guaranteed transactionality in that you should always receive messages in a 
		/// series as sent or received.
		/// </summary>
		/// <param name="lastMessageId">The Id of the last message that was sent to/from this number 
		/// You should make a blank request never having passed this value to establish the straight 
		/// of your history. You can pass 0 in to get all messages (generally not needed).</param>
		/// <returns>a stream of IMessage objects.</returns>
		public IMessageRecords GetMessages(string number, long lastMessageId)
		{
			GetMessagesRequest request = NewRequest<GetMessagesRequest>();
			// This overload sets LastMessageId and leaves Page and PageSize unset. The paged
			// overload does the reverse.
			request.LastMessageId = lastMessageId;
			request.PhoneNumber = number;
			// The fixed SupportedMimeTypes list is sent here rather than anything a caller
			// supplied at login.
			request.SupportedMimeTypes = SupportedMimeTypes;
			return CallMethod<GetMessagesResponse>(GetMessagesMethod, request);
		}

		/// <summary>
		/// Gets one or more messages (SMS or MMS) from the service for a given page the username 
		/// is not required for this method as it gathers the user's account ID from the 
		/// logged in session, this is to prevent a user gaining access to another user's 
		/// message history, however it does mean that this method is only available when the 
		/// user is logged in though the mobile application.
		/// </summary>
		/// <param name="page">If you would like to invoke page-based messaging, specify a page in this variable.</param>
		/// <param name="pageSize">If you would like to invoke page-based messaging, specify a page size in this variable.</param>
		/// <returns>a stream of IMessage objects.</returns>
		public IMessageRecords GetMessages(string number, int page, int pageSize)
		{
			GetMessagesRequest request = NewRequest<GetMessagesRequest>();
			request.Page = page;
			request.PageSize = pageSize;
			request.PhoneNumber = number;
			request.SupportedMimeTypes = SupportedMimeTypes;
			return CallMethod<GetMessagesResponse>(GetMessagesMethod, request);
		}

		/// <summary>
		/// Gets one or more messages (SMS or MMS) from the service filtered between dates
		/// </summary>
		/// <param name="sinceDate">The date from which to return records.</param>
		/// <param name="toDate">The date until records will be returned.</param>
		/// <returns>a stream of IMessage objects.</returns>
		public IMessageRecords GetMessages(string number, DateTime? sinceDate, DateTime? toDate)
		{
			// Date filtering uses a separate request type and the "getMessages2" method. The other
			// two overloads share "getMessages".
			GetMessagesRequest2 request = NewRequest<GetMessagesRequest2>();
			request.PhoneNumber = number;
			request.SinceDate = sinceDate;
			request.ToDate = toDate;
			request.SupportedMimeTypes = SupportedMimeTypes;
			return CallMethod<GetMessagesResponse>(GetMessagesMethod2, request);
		}

		/// <summary>
		/// Gets one or more messages (SMS or MMS) from the service between the participants.
		/// </summary>
		public IMessageRecords GetMessageThread(IEnumerable<string> to, string from)
		{
			GetMessageThreadRequest request = NewRequest<GetMessageThreadRequest>();
			request.To = to;
			request.From = from;
			return CallMethod<GetMessageThreadResponse>(GetMessageThreadMethod, request);
		}

		/// <summary>
		/// Post a new message to the server.
		/// </summary>
		/// <param name="from">Single sender phone number</param>
		/// <param name="to">Single recipient phone number.</param>
		/// <param name="message">message body.</param>
		/// <returns>a result set of registered destinations and any failures</returns>
		public IMessageReceipt SendMessage(string from, string to, string message)
		{
			// A single recipient is wrapped in a one-element array so all sends go through one
			// path.
			var numbers = new string[] { to };
			return SendMessage(from, numbers, message);
		}

		/// <summary>
		/// Post a new message to the server.
		/// </summary>
		/// <param name="from">Single sender phone number</param>
		/// <param name="to">One or more recipient phone numbers.</param>
		/// <param name="message">message body.</param>
		/// <returns>a result set of registered destinations and any failures</returns>
		public IMessageReceipt SendMessage(string from, IEnumerable<string> to, string message)
		{
			// The optional MMS fields are sent as null for a plain text message.
			return SendMessage(from, to, message, null, null, null, null);
		}

		/// <summary>
		/// Post a new message to the server.
		/// </summary>
		/// <param name="from">Single sender phone number</param>
		/// <param name="to">One or more recipient phone numbers.</param>
		/// <param name="message">message body.</param>
		/// <param name="subject">MMS subject line.</param>
		/// <param name="attachment">Base64 encoded attachment.</param>
		/// <param name="fileName">File name of the attachment.</param>
		/// <param name="mimeType">MimeType of the attachment.</param>
		/// <returns>a result set of registered destinations and any failures</returns>
		public IMessageReceipt SendMessage(string from, IEnumerable<string> to, string message, string subject, string attachment, string fileName, string mimeType)
		{
			SendMessageRequest request = NewRequest<SendMessageRequest>();
			request.To = to;
			request.Message = message;
			request.Subject = subject;
			request.Attachment = attachment;
			request.FileName = fileName;
			request.MimeType = mimeType;
			request.PhoneNumber = from;
			// The success check is skipped, so a response whose code is not Success is still returned
			// when it lists send results. Per-recipient failures are reported in the receipt
			// rather than as an exception.
			SendMessageResponse response = CallMethod<SendMessageResponse>(SendMessageMethod,
																		   request,
																		   skipSuccessCheck: true);
			// Handle bad requests as exceptions.
			if (response.SendResults == null || response.SendResults.Count == 0)
			{
				throw new LaxException(response);
			}
			return response;
		}

		/// <summary>
		/// Delete SMS or MMS messages from the server.
		/// </summary>
		/// <param name="number">The phone number to delete messages for.</param>
		/// <param name="messageIds">An array of message Ids.</param>
		public void DeleteMessages(string number, IEnumerable<long> messageIds)
		{
			DeleteMessagesRequest request = NewRequest<DeleteMessagesRequest>();
			request.MessageIds = messageIds;
			request.PhoneNumber = number;
			CallMethod<BaseResponse>(DeleteMessagesMethod, request);
		}

		/// <summary>
		/// Upate the message to old (ie read).
		/// </summary>
		/// <param name="number">The phone number to set messages as old for.</param>
		/// <param name="messageIds">An array of message Ids.</param>
		public void SetMessagesOld(string number, IEnumerable<long> messageIds)
		{
			SetMessagesOldRequest request = NewRequest<SetMessagesOldRequest>();
			request.MessageIds = messageIds;
			request.PhoneNumber = number;
			CallMethod<BaseResponse>(SetMessagesOldMethod, request);
		}

		#endregion

		#region E911 Methods

		/// <summary>
		/// Returns all telephone numbers with E911 status for the given service account
		/// and checks if the number given is e911 enabled
		/// </summary>
		/// <param name="number">telephone number to check</param>
		/// <returns>yes/no</returns>
		public String GetE911Status(String number)
		{
			GetE911StatusRequest request = NewRequest<GetE911StatusRequest>();
			request.telephoneNumber = number;

			return CallMethod<GetE911StatusResponse>(GetE911StatusMethod, request).status;
		}
		#endregion


		#region Pritenex Admin-Client methods

		/// <summary>
		/// Returns the stored google refresh token for the given client identifier.
		/// </summary>
		/// <param name="clientId">The external client identifier you setup in the Pritenex Connect Admin Tool</param>
		/// <returns>if exists, returns the google refresh token, otherwise returns null</returns>
		public String GetGoogleRefreshToken(String clientId)
		{
			// Empty and null client ids are both rejected with ArgumentNullException.
			if (string.IsNullOrEmpty(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}
			GetGoogleRefreshTokenRequest request = NewRequest<GetGoogleRefreshTokenRequest>();
			request.ClientId = clientId;

			var response = CallMethod<GetGoogleRefreshTokenResponse>(GetGoogleRefreshTokenMethod, request);

			// A null response or an empty token both come back as null, so callers test a single
			// case.
			if ((response != null) && (!string.IsNullOrEmpty(response.Token)))
			{
				// we have a token already stored, return
				return response.Token;
			}
			// otherwise, return null
			return null;
		}

		/// <summary>
		/// Sets the refresh token for the provided clientId.
		/// </summary>
		/// <param name="clientId">The client identifier to store the token against</param>
		/// <param name="token">The actual refresh token</param>
		public void SetGoogleRefreshToken(String clientId, String token)
		{
			// The token itself is not checked, so a null or empty token is sent as given.
			if (string.IsNullOrEmpty(clientId))
			{
				throw new ArgumentNullException(nameof(clientId));
			}

			SetGoogleRefreshTokenRequest request = NewRequest<SetGoogleRefreshTokenRequest>();
			request.ClientId = clientId;
			request.Token = token;

			CallMethod<BaseResponse>(SetGoogleRefreshTokenMethod, request);
		}
		#endregion

		#region Call Methods

		/// <summary>
		/// Returns calling number to dial when initiating a call to the given number.
		/// This must be called on call-initiation and the result persisted for the remainder of that
		/// call. It should never be called for an ongoing call.
		/// </summary>
		/// <param name="number">Destination phone number.</param>
		/// <param name="requestingNumber">Source phone number.</param>
		/// <returns>Phone number to dial.</returns>
		public String GetDialThroughNumber(String number, String requestingNumber)
		{
			GetDialThroughNumberRequest request = NewRequest<GetDialThroughNumberRequest>();
			request.Number = number;
			request.RequestingNumber = requestingNumber;

			// The overload without location leaves the latitude, longitude and IP fields at their
			// defaults.
			return CallMethod<GetDialThroughNumberResponse>(GetDialThroughNumberMethod, request).DialThrough;
		}

		/// <summary>
		/// Returns calling number to dial. If a close data center is available (as determine by
		/// our geolocation service or, optionally, your own based on latitude/longitude or IP address) the
		/// portal number associated with it will be supplied.
		/// </summary>
		/// <param name="number">Destination phone number.</param>
		/// <param name="requestingNumber">Source phone number.</param>
		/// <param name="latitude">Latitude for geolocation.</param>
		/// <param name="longitude">Longitude for geolocation.</param>
		/// <param name="ipAddress">IP address for geolocation.</param>
		/// <returns>Phone number to dial.</returns>
		public String GetDialThroughNumber(String number, String requestingNumber, double latitude, double longitude, String ipAddress)
		{
			GetDialThroughNumberRequest request = NewRequest<GetDialThroughNumberRequest>();
			request.Number = number;
			request.RequestingNumber = requestingNumber;
			request.Latitude = latitude;
			request.Longitude = longitude;
			request.IpAddress = ipAddress;

			return CallMethod<GetDialThroughNumberResponse>(GetDialThroughNumberMethod, request).DialThrough;
		}

		/// <summary>
		/// Returns the call session id for a callback from the service. The requesting number
		/// will be contacted to connect the given number.
		/// </summary>
		/// <param name="number">Number to call back.</param>
		/// <param name="requestingNumber">Number that should be called.</param>
		/// <returns>Unique call back session id.</returns>
		public String GetCallBack(String number, String requestingNumber)
		{
			GetCallBackRequest request = NewRequest<GetCallBackRequest>();
			request.Number = number;
			request.RequestingNumber = requestingNumber;

			return CallMethod<GetCallBackResponse>(GetCallBackMethod, request).SessionId;
		}

		/// <summary>
		/// Cancels call back sessions previously generated with GetCallBack
		/// </summary>
		/// <param name="sessionId">Call back session id</param>
		public void CancelCallBack(String sessionId)
		{
			CancelCallBackRequest request = NewRequest<CancelCallBackRequest>();
			request.SessionId = sessionId;

			CallMethod<BaseResponse>(CancelCallBackMethod, request);
		}

		#endregion

		#region Conference Methods

		/// <summary>
		/// Asks the service to generate a new conference key and return it to the requestor.
		/// This key can then be used to join multiple parties together on a conference call.
		/// Does not require accessToken. It is public.
		/// </summary>
		/// <returns>A conference key.</returns>
		public IConferenceKey CreateConference()
		{
			// A plain BaseRequest is used, so no access token is attached to this call.
			BaseRequest request = NewRequest<BaseRequest>();
			return CallMethod<CreateConferenceResponse>(CreateConferenceMethod, request);
		}

		/// <summary>
		/// Asks LAX for the current state of the current conference.
		/// This is an authenticated request. The accessToken is checked
		/// as well as the phone number bound to the service call.
		/// </summary>
		/// <param name="key">The conference key.</param>
		/// <returns>Information about the current state of the conference.</returns>
		public IConferenceState GetConferenceState(IConferenceKey key)
		{
			GetConferenceStateRequest request = NewRequest<GetConferenceStateRequest>();
			// key must not be null, because its fields are read without a check. The same holds in
			// DropFromConference.
			request.Number = key.Number;
			request.ConferenceKey = key.ConferenceKey;
			return CallMethod<GetConferenceStateResponse>(GetConferenceStateMethod, request);
		}

		/// <summary>
		/// Asks the service to kick a party from the conference.
		/// </summary>
		/// <param name="key">The conference key.</param>
		/// <param name="id">The unqique id of the caller.</param>
		public void DropFromConference(IConferenceKey key, long id)
		{
			DropFromConferenceRequest request = NewRequest<DropFromConferenceRequest>();
			request.Number = key.Number;
			request.ConferenceKey = key.ConferenceKey;
			request.Id = id;
			CallMethod<BaseResponse>(DropFromConferenceMethod, request);
		}

		#endregion

		/// <summary>
		/// Generates a Uri that allows you to fetch media content from the server for a 
		/// given SMS or MMS message.
		/// </summary>
		/// <param name="mms">An instance of SMS or MMS.</param>
		/// <returns>
		/// A uri that points to the media resource.
		/// </returns>
		public Uri GetMediaUri(string number, IShortMessage mms)
		{
			if (mms == null)
			{
				throw new ArgumentNullException("mms");
			}
			// An empty attachment is rejected before UriBuilder, which would otherwise fail on an
			// empty string.
			if (String.IsNullOrEmpty(mms.Attachment))
			{
				throw new FormatException("The message has no attachment.");
			}
			UriBuilder builder = new UriBuilder(mms.Attachment);
			// Parsing an empty string yields an empty collection whose ToString url-encodes the
			// pairs, so a token or number with reserved characters stays one query value.
			NameValueCollection param = HttpUtility.ParseQueryString(String.Empty);
			// If no one is logged in, the token is null and the link carries no usable session.
			param.Add(AccessTokenParam, _accessToken);
			param.Add(PhoneNumberParam, number);
			// Setting Query replaces any query string already present on the attachment URL, so
			// only the token and number pairs remain.
			builder.Query = param.ToString();
			return builder.Uri;
		}

		/// <summary>
		/// Return the latest billing service status.
		/// </summary>
		/// <returns>Billing status message.</returns>
		public String GetBillingServiceStatus()
		{
			// This also uses BaseRequest and is sent without the session token.
			BaseRequest request = NewRequest<BaseRequest>();
			return CallMethod<GetBillingServiceStatusResponse>(GetBillingServiceStatusMethod, request).Message;
		}


		#endregion

		#region Utility Methods
		/// <summary>
		/// Creates an instance of a derived request class type and initializes it 
		/// with some shared values.
		/// </summary>
		/// <typeparam name="T">The BaseRequest derived type.</typeparam>
		/// <returns></returns>
		private T NewRequest<T>() where T : BaseRequest, new()
		{
			T instance = new T();
			instance.ApiKey = _apiKey;
			// Letting clients adjust and keep upto date with the Lax API.
			instance.ApiVersion = _apiVersion;
			// Letting clients identify usage and dependencies on specific versions.
			instance.AppVersion = _appVersion;
			// Only types derived from AuthenticatedRequest carry the session token. Methods built
			// on BaseRequest, such as CreateConference, GetProducts and GetBillingServiceStatus,
			// are sent with the api key alone.
			AuthenticatedRequest authenticatedRequest = instance as AuthenticatedRequest;
			if (authenticatedRequest != null)
			{
				// Including the session token.
				authenticatedRequest.AccessToken = _accessToken;
			}
			return instance;
		}

		/// <summary>
		/// Lax service methods all use the POST http method and return a LaxResponse type.
		/// </summary>
		/// <typeparam name="T">Lax response type.</typeparam>
		/// <param name="method">Rest method name.</param>
		/// <param name="req">Base request.</param>
		/// <param name="skipSuccessCheck">Some methods don't throw a LaxException where the call succeeded.</param>
		/// <returns></returns>
		private T CallMethod<T>(String method, BaseRequest req, bool skipSuccessCheck = false) where T : BaseResponse, new()
		{
			if (String.IsNullOrEmpty(method))
			{
				throw new ArgumentNullException("method");
			}
			if (req == null)
			{
				throw new ArgumentNullException("req");
			}
			// The request id is taken before sending so the request and any error trace share one
			// id.
			RequestId rid = TraceRequest();
			T response = RequestMethod<T>(System.Net.Http.HttpMethod.Post, method, req, rid);
			// Only a code other than Success throws here. Callers that pass skipSuccessCheck get every
			// response back and must judge the code themselves, as CheckVersion and SendMessage
			// do.
			if (!skipSuccessCheck && response.Code != (int) LaxResponseCode.Success)
			{
				// When the raw numeric code and the typed LaxResponseCode differ, the raw number
				// is logged, so a code the enum does not map is still visible in the trace. When
				// they match, the enum name is logged instead.
				if (response.Code != (int) response.LaxResponseCode)
				{
					rid.Trace(TraceEventType.Error, TraceLaxErrorFormat, response.Code, response.ErrorMessage);
				}
				else
				{
					rid.Trace(TraceEventType.Error, TraceLaxErrorFormat, response.LaxResponseCode, response.ErrorMessage);
				}
				// The error is traced before the throw, so the failure is logged even if the
				// caller swallows the LaxException.
				throw new LaxException(response);
			}
			return response;
		}

		/// <summary>
		/// Generate the device information string from the DeviceInfo object.
		/// The result is truncated to the maximum device length.
		/// </summary>
		/// <param name="device">User agent string</param>
		/// <returns>A string representation of the DeviceInfo object. ('platform device.uniqueIdentifier.vendorIdentifier operatingSystemVersion appVersion')</returns>
		private String GetDeviceInfo(String device)
		{
			String deviceInfo = new DeviceInfo(device).ToString();
			// The device string is cut to its first 500 characters. For example, a 620-character
			// string keeps characters 0 through 499.
			if (deviceInfo.Length > MaxDeviceLength)
			{
				return deviceInfo.Substring(0, MaxDeviceLength);
			}
			return deviceInfo;
		}

		#endregion
	}
}
