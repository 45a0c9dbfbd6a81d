/*
 * Thrown by Validate on HTTP 400, with the response body as its message.
 */
using System;

namespace Installer.Exceptions
{
    public class ClientInvalidException : Exception
    {
        public ClientInvalidException(string message) : base(message)
        {
        }
    }
}
