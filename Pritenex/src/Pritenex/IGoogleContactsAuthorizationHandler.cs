using System;
using System.Threading.Tasks;
using Pritenex.EventArgs;

namespace Pritenex
{
	/// <summary>
	/// Runs Google's sign-in for the contacts scope and reports how it goes.
	/// </summary>
	public interface IGoogleContactsAuthorizationHandler
	{
		event EventHandler<StatusChangedEventArgs> StatusChanged;

		/// <summary>
		/// Raised once at the end of each attempt, authorized or not.
		/// </summary>
		event EventHandler<AuthorizationChangedEventArgs> UserAuthorized;

		/// <summary>
		/// Starts an attempt off the caller's thread; the task's result tells whether it
		/// authorized.
		/// </summary>
		Task<Boolean> TryAuthorizeAsync();
	}
}
