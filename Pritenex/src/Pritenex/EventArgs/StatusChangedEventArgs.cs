using System;

namespace Pritenex.EventArgs
{
	/// <summary>
	/// A step of the Google sign-in, as text for the user.
	/// </summary>
	public class StatusChangedEventArgs : System.EventArgs
	{
		public StatusChangedEventArgs(String status)
		{
			Status = status;
		}

		public String Status { get; private set; }
	}
}
