/*
 * Exception with a fixed message and no parameters or extra state.
 */
using System;

namespace Installer.Exceptions
{
    public class InstallTimeoutException : Exception
    {
        public InstallTimeoutException() : base("A instalação excedeu o tempo limite.")
        {
        }
    }
}
