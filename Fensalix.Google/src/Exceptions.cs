/*
 * Exceptions for failed requests to the service. A base type carries the WebResponse, and there is
 * one subtype for each sign-in error, which Utilities.GetAuthException picks from the reply's
 * Error value. Callers can catch the base type to handle any failure, or a subtype to react to one
 * cause. Only the captcha case carries extra data.
 */
using System;
using System.Net;

namespace Fensalix.Google
{
    /// <summary>
    /// A request to the service failed. Response is the reply, when there was one.
    /// </summary>
    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message, WebResponse response)
            : base(message)
        {
            Response = response;
        }

        public WebResponse Response { get; private set; }
    }

    /// <summary>
    /// GetAuthException maps the BadAuthentication error to this type. Each subtype below likewise
    /// stands for exactly one Error value.
    /// </summary>
    public class InvalidCredentialsException : GDataRequestException
    {
        public InvalidCredentialsException(string message, WebResponse response) : base(message, response) { }
    }

    public class AccountDeletedException : GDataRequestException
    {
        public AccountDeletedException(string message, WebResponse response) : base(message, response) { }
    }

    public class AccountDisabledException : GDataRequestException
    {
        public AccountDisabledException(string message, WebResponse response) : base(message, response) { }
    }

    public class NotVerifiedException : GDataRequestException
    {
        public NotVerifiedException(string message, WebResponse response) : base(message, response) { }
    }

    public class ServiceUnavailableException : GDataRequestException
    {
        public ServiceUnavailableException(string message, WebResponse response) : base(message, response) { }
    }

    /// <summary>
    /// The service wants the captcha at Url (absolute) answered; the answer goes back with Token.
    /// </summary>
    public class CaptchaRequiredException : GDataRequestException
    {
        public CaptchaRequiredException(string message, WebResponse response, string url, string token)
            : base(message, response)
        {
            Url = url;
            Token = token;
        }

        public string Url { get; private set; }

        public string Token { get; private set; }
    }
}
