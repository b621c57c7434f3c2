/*
 * Builds authentication brokers for a given server address and cookie container, and hands each
 * one out behind a wrapper. The wrapper passes token validation straight to the inner broker and
 * disposes that broker only once.
 */
using System;
using System.Net;
using Aras.PDFTron.BrokerService;

namespace Aras.Server.Vault
{
    internal class AuthenticationBrokerFactory : IAuthenticationBrokerFactory
    {

        public IAuthenticationBroker CreateBroker(Uri uri, CookieContainer cookieContainer)
        {
            return new WrappedAuthenticationBroker(new AuthenticationBroker(uri, cookieContainer));
        }
    }

    internal class WrappedAuthenticationBroker : IAuthenticationBroker, IDisposable
    {
        /// <summary>
        /// Client is the wrapped broker, which this object owns and disposes. disposedValue stops
        /// the inner Dispose from running a second time.
        /// </summary>
        private readonly AuthenticationBroker Client; bool disposedValue = false;

        public WrappedAuthenticationBroker(AuthenticationBroker brokerClient)
        {
            Client = brokerClient;
        }

        public string ValidateFileDownloadTokenAndPromote(string fileToken, FileDownloadParameters param,  string userName,string userPassword)
        {
            return Client.ValidateFileDownloadTokenAndPromote(fileToken, param, userName, userPassword);
        }

        /// <summary>
        /// Only the managed path (disposing true) releases the inner broker. A later call finds
        /// disposedValue set and does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Client.Dispose();
                }
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
