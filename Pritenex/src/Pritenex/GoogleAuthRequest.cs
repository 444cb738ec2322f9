using System;
using System.Threading;
using Google.GData.Client;
using Pritenex.Models;
using Pritenex.EventArgs;

namespace Pritenex
{
	/// <summary>
	/// Runs one authorization attempt and exposes it as an IAsyncResult; Begin can be called again
	/// to start a new attempt on the same instance.
	/// </summary>
	public class GoogleAuthRequest : IAsyncResult, IDisposable
	{
		/// <summary>
		/// The redirect URI used to send back the authorization result.
		/// It must be the same as the one registered with the Google API.
		/// </summary>
		private const string AuthorizationCompleteEndpoint = "https://callback.example";
		private readonly String _clientId;

		/// <summary>
		/// The URL that accepts authorization requests for the contacts API scope
		/// This implicitly assumes access to all user contacts.
		/// </summary>
		private const string AuthorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
		private const string Scope = "https://www.googleapis.com/auth/contacts";

		private readonly IGoogleAuthHandler _handler;
		private readonly Object _sync;
		private ManualResetEvent _event;
		private bool _completed;
		private AsyncCallback _callback;
		private readonly IGoogleContactsAuthorizationHandler _googleAuthHandler;
		private String _accessToken;
		private string _refreshToken;

		Boolean IAsyncResult.CompletedSynchronously { get { return false; } }
		Object IAsyncResult.AsyncState { get; }

		public Boolean IsCompleted
		{
			get
			{
				lock (_sync)
				{
					return _completed;
				}
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				lock (_sync)
				{
					if (_event == null)
					{
						// Created on first request and starts signaled if the request already
						// finished, so a late waiter does not block forever.
						_event = new ManualResetEvent(_completed);
					}
					return _event;
				}
			}
		}

		OAuth2Parameters _OAuth2Parameters;

		public OAuth2Parameters OAuth2Parameters
		{
			get { return _OAuth2Parameters; }
			private set
			{
				if (_OAuth2Parameters != value)
				{
					_OAuth2Parameters = value;
				}
			}
		}

		public GoogleAuthRequest(String clientId, IGoogleAuthHandler handler)
		{
			_clientId = clientId;
			if (handler == null) throw new ArgumentNullException("handler");
			if (handler.Dispatcher == null)
			{
				throw new ArgumentException("The authorization handler must have a dispatcher.", "handler");
			}
			_sync = new Object();
			_event = null;
			_completed = false;
			_handler = handler;
			_callback = null;
			OAuth2Parameters = null;

			String[] scopes = { Scope };
			_googleAuthHandler = new GoogleContactsAuthorizationHandler(handler, _clientId, AuthorizationEndpoint, AuthorizationCompleteEndpoint, scopes);
			// We need to track status changes.
			_googleAuthHandler.StatusChanged += AuthorizationHandler_StatusChanged;
			// We need to watch for the user authorization
			_googleAuthHandler.UserAuthorized += AuthorizationHandler_UserAuthorized;
		}

		~GoogleAuthRequest()
		{
			Dispose(false);
		}

		/// <summary>
		/// Attempts to refresh the access token.
		/// </summary>
		/// <param name="callback">Callback method when the async request has completed.</param>
		public void Begin(AsyncCallback callback = null)
		{
			lock (_sync)
			{
				// Reset lets a new attempt reuse the existing wait handle instead of leaving it
				// signaled.
				_completed = false;
				if (_event != null)
				{
					_event.Reset();
				}
			}
			OAuth2Parameters = null;
			// The callback is stored before queuing the work so a fast completion still finds it.
			_callback = callback;
			ThreadPool.QueueUserWorkItem(RefreshAccessToken);
		}

		/// <summary>
		/// Cancels the async request if it is in progress.
		/// </summary>
		public void Cancel()
		{
			Done();
		}

		/// <summary>
		/// Cancel an outstanding request and cleanup any resources.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Releases all resources used by this <see cref="GoogleAuthRequest"/>.
		/// </summary>
		/// <filterpriority>2</filterpriority>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			// The finalizer path does nothing because the only resources are managed objects.
			if (!disposing) return;
			Done();
			// A sign-in still running no longer reaches this request.
			_googleAuthHandler.StatusChanged -= AuthorizationHandler_StatusChanged;
			_googleAuthHandler.UserAuthorized -= AuthorizationHandler_UserAuthorized;
			lock (_sync)
			{
				if (_event != null)
				{
					_event.Close();
					_event = null;
				}
			}
			_callback = null;
			OAuth2Parameters = null;
		}

		/// <summary>
		/// Marks the async request as done and notifies all listeners.
		/// </summary>
		private void Done()
		{
			lock (_sync)
			{
				_completed = true;
				if (_event != null)
				{
					_event.Set();
				}
			}
			// Exchange hands the callback to only one caller, so it runs at most once even if
			// Cancel and completion race.
			var callback = Interlocked.Exchange(ref _callback, null);
			if (callback != null)
			{
				callback.Invoke(this);
			}
		}

		private OAuth2Parameters GetNewParams()
		{
			return new OAuth2Parameters
			{
				ClientId = _clientId,
				AccessToken = _accessToken,
				RefreshToken = _refreshToken,
				RedirectUri = AuthorizationCompleteEndpoint,
				Scope = Scope
			};
		}

		/// <summary>
		/// Runs on a thread pool thread; a saved refresh token skips the sign-in flow entirely.
		/// </summary>
		private void RefreshAccessToken(Object state)
		{
			var tokenData = _handler.GetContactsTokenData();
			if (!String.IsNullOrEmpty(tokenData.ContactsRefreshToken))
			{
				_accessToken = tokenData.ContactsAccessToken;
				_refreshToken = tokenData.ContactsRefreshToken;

				// Return the result
				OAuth2Parameters = GetNewParams();
				OAuth2Parameters.TokenExpiry = tokenData.ContactsAccessTokenExpires;
				Done();
				return;
			}

			// Completion then arrives only through the UserAuthorized event.
			_googleAuthHandler.TryAuthorizeAsync();
		}

		private void SaveTokenData()
		{

			var tokenData = new GoogleContactsTokenData()
			{
				ContactsAccessToken = OAuth2Parameters.AccessToken,
				ContactsRefreshToken = OAuth2Parameters.RefreshToken,
				ContactsAccessTokenExpires = OAuth2Parameters.TokenExpiry
			};
			_handler.SaveGoogleContactsTokenData(tokenData);
		}

		private void AuthorizationHandler_StatusChanged(object sender, StatusChangedEventArgs e)
		{

		}

		private void AuthorizationHandler_UserAuthorized(object sender, AuthorizationChangedEventArgs e)
		{
			// A refusal leaves the request pending until Cancel or Dispose.
			if (e.Authorized)
			{
				_accessToken = e.AccessToken;
				_refreshToken = e.RefreshToken;

				// Return the result
				OAuth2Parameters = GetNewParams();
				// Expiry is measured from local time at receipt; ExpiresIn of 3600 gives one hour
				// from now.
				OAuth2Parameters.TokenExpiry = DateTime.Now.AddSeconds(e.ExpiresIn);

				// Tokens are saved before Done so the callback sees them persisted.
				SaveTokenData();
				// The user is authorized. We are done.
				Done();
			}
			
		}
	}

}
