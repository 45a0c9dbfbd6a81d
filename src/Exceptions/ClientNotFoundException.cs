/*
 * Thrown by Validate on HTTP 404; it keeps the crm as given and builds its message from it.
 */
using System;

namespace Installer.Exceptions
{
    public class ClientNotFoundException : Exception
    {
        public string codigoCRM { get; private set; }

        public ClientNotFoundException(string codigoCRM) : base($"Cliente {codigoCRM} não encontrado.")
        {
            this.codigoCRM = codigoCRM;
        }
    }
}
