/*
 * Exception type carrying only a message, with no extra state.
 */
using System;

namespace Installer.Exceptions
{
    public class BackupRestoreException : Exception
    {
        public BackupRestoreException(string message) : base(message)
        {
        }
    }
}
