/*
 * Exception type that carries a message and an optional inner exception through the base
 * constructors and adds no members of its own.
 */
using System;

namespace JaldeMex.BrandIdentity.Common.Exceptions
{
    public class WebBrowserException : Exception
    {
        public WebBrowserException() : base()
        {
        }

        public WebBrowserException(string message) : base(message)
        {
        }

        public WebBrowserException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
