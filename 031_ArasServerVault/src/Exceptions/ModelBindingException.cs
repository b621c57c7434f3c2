/*
 * Carries only a message; thrown when a request can't be bound to its view model.
 */
using System;

namespace Aras.Server.Vault.Exceptions
{
    public class ModelBindingException : Exception
    {
        public ModelBindingException(string message) : base(message)
        {
        }
    }
}
