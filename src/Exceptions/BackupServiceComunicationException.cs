/*
 * Exception subclass that carries a message and adds no fields of its own.
 */
using System;

namespace Installer.Exceptions
{
    public class BackupServiceComunicationException : Exception
    {
        public BackupServiceComunicationException(string message) : base(message)
        {
        }
    }
}
