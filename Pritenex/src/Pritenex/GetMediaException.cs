/*
 * Exception carrying the HTTP status of a failed media fetch, built either from a web response's
 * status and description or from values passed in.
 */
using System;
using System.Net;

namespace Pritenex
{
  public class GetMediaException : ApplicationException
  {
    public HttpStatusCode StatusCode {private set;get;}
    public GetMediaException(HttpWebResponse response) : base(response.StatusDescription)
    {
      this.StatusCode = response.StatusCode;
    }
    public GetMediaException(HttpStatusCode statusCode, string message) : base(message)
    {
      this.StatusCode = statusCode;
    }
  }
}
