/*
 * Exception that only forwards its message to the base Exception.
 */
using System;

namespace Installer.Exceptions
{
    public class ProductChecksumException : Exception
    {
        public ProductChecksumException(string message) : base(message)
        {
        }
    }
}
