/*
 * An exception that carries the HTTP status code of a failed request along with its message. It
 * writes that code into serialization data and reads it back, so the code survives a serialized
 * round trip.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;

namespace Sfo.Api
{
    /// <summary>
    /// Http error description.
    /// </summary>
    [Serializable]
    public class WebServiceClientException : Exception, ISerializable
    {
        private const string CodeKey = "code";
        private const string ErrorMessageFormat = "Request failed. HTTP Status: {0} - {1}, Uri: {2}";

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        public WebServiceClientException()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="code">Http status code.</param>
        /// <param name="message">Error message.</param>
        public WebServiceClientException(HttpStatusCode code, string message)
            : base(message)
        {
            this.Code = code;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="response">Http response.</param>
        public WebServiceClientException(HttpResponseMessage response)
            : base(GetErrorMessage(response))
        {
            // Without a response, the code falls back to NoContent and the message is null, so the
            // base class supplies its default message.
            this.Code = response == null ? HttpStatusCode.NoContent : response.StatusCode;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        protected WebServiceClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The base constructor restores the message and other base data first, and only then
            // is the status code read from the same info.
            this.Deserialize(info);
        }

        private static string GetErrorMessage(HttpResponseMessage response)
        {
            if (response == null)
                return null;

            // For example, a 404 response with reason "Not Found" gives "Request failed. HTTP
            // Status: 404 - Not Found, Uri: " followed by the request URI.
            return string.Format(ErrorMessageFormat, (int)response.StatusCode, response.ReasonPhrase, response.RequestMessage.RequestUri);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Http status code.
        /// </summary>
        public HttpStatusCode Code
        {
            get;
            // Set only in the constructors and in Deserialize; the parameterless constructor
            // leaves it at 0.
            private set;
        }
        #endregion

        #region System.Runtime.Serialization.ISerializable

        /// <summary>
        /// Serialization.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            // Stored as an int under the "code" key, which Deserialize reads back with GetInt32;
            // renaming the key on only one side makes deserialization throw
            // SerializationException.
            info.AddValue(CodeKey, (int)this.Code);
        }

        /// <summary>
        /// Deserialization.
        /// </summary>
        private void Deserialize(SerializationInfo info)
        {
            this.Code = (HttpStatusCode)info.GetInt32(CodeKey);
        }
        #endregion
    }
}
