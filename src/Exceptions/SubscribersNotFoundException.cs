/*
 * Thrown when no subscriber is left; ModalLoginPassaporte stores it so that LoginWithEmail
 * rethrows it.
 */
using System;

namespace Installer.Exceptions
{
    public class SubscribersNotFoundException : Exception
    {
        public SubscribersNotFoundException() : base("Nenhum código de cliente vinculado ao usuário do Passaporte.")
        {
        }
    }
}
