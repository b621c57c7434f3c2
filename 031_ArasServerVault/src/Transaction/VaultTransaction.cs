/*
 * Holds one vault transaction's id, database name, file ids, implicit flag and user token. It also
 * keeps a thread-safe map of resumable upload sessions keyed by file id, which callers start or
 * rejoin and later look up.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Aras.Server.Vault.Transaction
{
    internal class VaultTransaction
    {
        private readonly ConcurrentDictionary<string, ResumableSession> _resumableSessions;
        public List<string> FilesIds { get; }
        public string Id { get; }
        public string DatabaseName { get; }
        public bool IsImplicit { get; set; }
        public string UserToken { get; set; }

        public VaultTransaction(string transactionId) : this(transactionId, string.Empty) { }

        public VaultTransaction(string transactionId, string databaseName)
        {
            Id = transactionId;
            DatabaseName = databaseName;
            FilesIds = new List<string>();
            IsImplicit = false;
            _resumableSessions = new ConcurrentDictionary<string, ResumableSession>();
        }

        public ResumableSession GetOrStartResumableFileUploadSession(string fileId, long fileSize)
        {
            // A new session is built on every call, but GetOrAdd keeps any session already stored
            // for fileId, so fileSize only applies to the first call for that file.
            var newSession = new ResumableSession(fileId, Id);
            newSession.State.TotalBytes = fileSize;

            return _resumableSessions.GetOrAdd(fileId, newSession);
        }

        public ResumableSession GetResumableFileUploadSession(string fileId)
        {
            // TryGetValue leaves session null when no upload was started for fileId, so callers
            // get null for unknown files.
            _resumableSessions.TryGetValue(fileId, out var session);
            return session;
        }
    }
}
