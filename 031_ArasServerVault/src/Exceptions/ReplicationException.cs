/*
 * Serializable exception that carries only a message and no extra state.
 */
using System;

namespace Aras.Server.Vault.Exceptions
{
    [Serializable]
    public class ReplicationException : Exception
   {
       public ReplicationException(string msg) : base(msg)
       {
       }
    }
}
