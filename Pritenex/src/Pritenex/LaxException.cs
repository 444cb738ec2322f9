/*
 * Exception built from a failed API response, keeping both the raw code and its enum form, with
 * the message chosen by GetErrorMessage.
 */
using System;

namespace Pritenex
{
  public class LaxException : ApplicationException
  {
    public LaxResponseCode ErrorCode {private set;get;}
    public int OriginalErrorCode {private set;get;}

    /// <summary>
    /// A null response makes GetErrorMessage throw ArgumentNullException before this body runs.
    /// </summary>
    public LaxException(IBaseResponse response) : base(GetErrorMessage(response))
    {
      this.OriginalErrorCode = response.Code;
      this.ErrorCode = response.LaxResponseCode;
    }

    static public string GetErrorMessage(IBaseResponse response)
    {
      if(response == null)
        throw new ArgumentNullException("response");
      // Order of choice: the server's own text if present; else the enum name when the code is a
      // defined value; else the generic text with the raw number appended.
      if(!string.IsNullOrEmpty(response.ErrorMessage))
        return response.ErrorMessage;
      if(response.Code == (int)response.LaxResponseCode)
        return response.LaxResponseCode.ToString();
      return "Request failed with unexpected error code: " + response.Code;
    }
  }
}
