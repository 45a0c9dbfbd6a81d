/*
 * Exception whose message ModalLoginPassaporte and ModalCloudBackupSelect show to the user.
 */
using System;

namespace Installer.Exceptions
{
    public class APIComunicationException : Exception
    {
        public APIComunicationException(string message) : base(message)
        {
        }
    }
}
