/*
 * Plain exception type that only passes its message to Exception.
 */
using System;

namespace Installer.Exceptions
{
    public class APIProxyRequiredException : Exception
    {
        public APIProxyRequiredException(string message) : base(message)
        {
        }
    }
}
