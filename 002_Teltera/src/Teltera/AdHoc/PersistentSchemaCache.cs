/*
 * Stores database schema metadata per schema id in the shared DatabaseSchemaCache: the version,
 * constraints, visible or all tables, stored procedure lists and metadata, and invalid names. Each
 * entry's key is the section name, "_" and the schema id, and its value is a BinaryFormatter
 * stream holding a UTC timestamp and then the payload. Reads drop entries older than
 * SchemaCacheTimeout and fall back to empty arrays, while errors are logged and swallowed. Each
 * section and schema pair has its own reader/writer lock: Get methods read under it, and Append
 * methods read, merge and rewrite an entry inside a single write lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using AdHoc.Cache.DataCache;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc
{
    internal static class PersistentSchemaCache
    {
        #region Locks

        /// <summary>
        /// One lock per schema id for the Version section, created on first use by ReadLock or
        /// WriteLock; the dictionaries below do the same for the other sections.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> VersionLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> ConstraintLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> VisibleTableLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> AllTableLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> SpListLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> SpMetadataLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();
        private static readonly ConcurrentDictionary<string, ReaderWriterLockSlim> InvalidsLocks = new ConcurrentDictionary<string, ReaderWriterLockSlim>();

        /// <summary>
        /// Maps each of the seven sections to its lock dictionary, so a read of one section never
        /// waits on a write to another section or to another schema id. A section missing from this
        /// map would make SchemaLocks[section] throw KeyNotFoundException.
        /// </summary>
        private static readonly ConcurrentDictionary<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>> SchemaLocks =
            new ConcurrentDictionary<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(new[]
            {
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.Version, VersionLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.Constraints, ConstraintLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.VisibleTables, VisibleTableLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.AllTables, AllTableLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.SpLists, SpListLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.SpMetadata, SpMetadataLocks),
                new KeyValuePair<SchemaCacheSection, ConcurrentDictionary<string, ReaderWriterLockSlim>>(SchemaCacheSection.InvalidsData, InvalidsLocks),
            });

        /// <summary>
        /// Passes false plus this pair's lock to EntityLocker; callers wrap the result in using, so
        /// it is disposed when the block ends. GetOrAdd may run the factory twice under a race, but
        /// only one lock instance is stored and returned to every caller.
        /// </summary>
        private static EntityLocker ReadLock(SchemaCacheSection section, string schemaId)
        {
            return new EntityLocker(false, SchemaLocks[section]
                .GetOrAdd(schemaId, key => new ReaderWriterLockSlim()));
        }

        /// <summary>
        /// Same as ReadLock but passes true, and is used by every method here that calls Set on the
        /// cache.
        /// </summary>
        private static EntityLocker WriteLock(SchemaCacheSection section, string schemaId)
        {
            return new EntityLocker(true, SchemaLocks[section]
                .GetOrAdd(schemaId, key => new ReaderWriterLockSlim()));
        }

        #endregion
        
        #region Data retrieval helpers

        /// <summary>
        /// Keeps each datasource whose name matches at least one required name, in the order of
        /// allDatasources; an empty required list gives an empty result.
        /// </summary>
        private static IDataSource[] GetMatchingDatasources(string[] requiredDatasources, IEnumerable<IDataSource> allDatasources, string[] possibleConnectionAliases)
        {
            return allDatasources.Where(table => 
                requiredDatasources.Any(rqDs => DatabaseToolkit.NameMatchesUserInput(table, rqDs, possibleConnectionAliases))).ToArray();
        }

        /// <summary>
        /// The reverse of GetMatchingDatasources: returns the required names that no known
        /// datasource matches. For example, required {A, B} and known {A} gives {B}, and an empty
        /// known list returns every required name.
        /// </summary>
        internal static string[] GetMissingDatasources(string[] requiredDatasources, IEnumerable<IDataSource> knownDatasources, string[] possibleConnectionAliases)
        {
            return requiredDatasources.Where(rqDs => !knownDatasources.Any(tblKnown => DatabaseToolkit.NameMatchesUserInput(tblKnown, rqDs, possibleConnectionAliases))).
                ToArray();
        }
        
        #endregion
        
        #region Database version support

        internal static void WriteVersionCacheToDisk(string schemaId, Version version)
        {
            // Any serialization or cache failure is only logged, so a failed write just means the
            // next read misses.
            try
            {
                byte[] buffer;

                // The payload is serialized before the lock is taken, so the write lock covers
                // only the Set call.
                using (var ms = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();

                    //Log the time of caching
                    formatter.Serialize(ms, DateTime.UtcNow);
                    // Order matters: readers deserialize the timestamp first and the version
                    // second.
                    formatter.Serialize(ms, version);

                    buffer = ms.ToArray();
                }

                using (WriteLock(SchemaCacheSection.Version, schemaId))
                {
                    AdHocContext.Caches.DatabaseSchemaCache.Set(SchemaCacheSection.Version + "_" + schemaId, buffer);
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }
        }

        internal static Version ReadVersionCacheFromDisk(string schemaId)
        {
            Version version = null;

            try
            {
                byte[] buffer;
                // The lock covers only the fetch; deserializing works on the local buffer
                // afterwards.
                using (ReadLock(SchemaCacheSection.Version, schemaId))
                {
                    buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(SchemaCacheSection.Version + "_" + schemaId);
                }

                // A null stream is treated as no entry, and version stays null.
                using (var ms = DataCacheHelpers.GetNullableMemoryStream(buffer))
                {
                    if (ms != null)
                    {
                        var formatter = new BinaryFormatter();

                        //Check if the cache is still valid
                        var cacheMoment = (DateTime)formatter.Deserialize(ms);

                        // The age check is inclusive. With a 1-hour timeout, an entry written 30
                        // minutes ago gives 0:30 <= 1:00 and is used; one written 2 hours ago is
                        // skipped and null is returned.
                        if (DateTime.UtcNow.Subtract(cacheMoment) <= AdHocSettings.SchemaCacheTimeout)
                        {
                            version = (Version)formatter.Deserialize(ms);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }

            return version;
        }

        #endregion
        
        #region Database constraints support
        /// <summary>
        /// Result of ReadConstraintsData: the tables whose relationships were scanned when the
        /// constraints were cached, keyed by FullName, and the constraints found among them.
        /// </summary>
        private class ConstraintsData
        {
            internal Dictionary<string, Table> TablesMet;
            internal Constraint[] Constraints;

        }
        /// <summary>
        /// cacheMoment returns the stored timestamp when a valid entry is read; on a miss, an
        /// expired entry or an error it is reset to now.
        /// </summary>
        private static ConstraintsData ReadConstraintsData(string schemaId, ref DateTime cacheMoment) {
            Table[] tablesMet = null;
            Constraint[] constraints = null;

            try
            {
                byte[] buffer;
                using (ReadLock(SchemaCacheSection.Constraints, schemaId))
                {
                    buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(SchemaCacheSection.Constraints + "_" + schemaId);
                }

                using (var ms = DataCacheHelpers.GetNullableMemoryStream(buffer))
                {
                    if (ms != null)
                    {
                        var formatter = new BinaryFormatter();

                        //Check if the cache is still valid
                        cacheMoment = (DateTime)formatter.Deserialize(ms);

                        if (DateTime.UtcNow.Subtract(cacheMoment) <= AdHocSettings.SchemaCacheTimeout)
                        {
                            // Both arrays must be read in the order they were written: tables
                            // first, then constraints.
                            tablesMet = (Table[])formatter.Deserialize(ms);
                            constraints = (Constraint[])formatter.Deserialize(ms);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure after the tables were read but before the constraints could leave one
                // array set, so both are cleared to keep the pair consistent.
                tablesMet = null;
                constraints = null;

                Log.WriteError(String.Empty, exp);
            }            

            // If either array is missing, both are replaced with empty arrays, and an incomplete
            // entry is handled as a miss.
            if (tablesMet == null || constraints == null)
            {
                //Nothing's in the cache, eee!
                cacheMoment = DateTime.UtcNow;

                tablesMet = new Table[0];
                constraints = new Constraint[0];
            }

            return new ConstraintsData{ TablesMet = tablesMet.ToDictionary(t => t.FullName, t => t), Constraints = constraints };
        }

        /// <summary>
        /// The cacheMoment passed in is stored as the timestamp, so a caller that passes the value
        /// returned by GetConstraintsFromDiskCache keeps the entry's original age.
        /// </summary>
        internal static void WriteConstraintsToDiskCache(string schemaId, Constraint[] constraints, Table[] tablesMet, DateTime cacheMoment)
        {
            if (!AdHocSettings.CacheSchema)
            {
                return;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "WriteConstraintsCacheToDisk");
            

            try
            {
                byte[] buffer;

                using (var ms = new MemoryStream())
                {
                    var formatter = new BinaryFormatter();

                    // Same layout that ReadConstraintsData expects: timestamp, tables, then
                    // constraints.
                    formatter.Serialize(ms, cacheMoment);
                    formatter.Serialize(ms, tablesMet);
                    formatter.Serialize(ms, constraints);

                    buffer = ms.ToArray();
                }

                using (WriteLock(SchemaCacheSection.Constraints, schemaId))
                {
                    AdHocContext.Caches.DatabaseSchemaCache.Set(SchemaCacheSection.Constraints + "_" + schemaId, buffer);
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "WriteConstraintsCacheToDisk");
            
        }

        /// <summary>
        /// Both dictionaries are changed in place. missedTables gains requested tables that the
        /// cache has not scanned, and tablesToMeet can grow. cacheMoment returns the cached entry's
        /// timestamp, or now on a miss.
        /// </summary>
        internal static Constraint[] GetConstraintsFromDiskCache(string schemaId,
            Dictionary<string, Table> tablesToMeet, Dictionary<string, Table> missedTables, ref DateTime cacheMoment)
        {
            // With caching off, every requested table counts as missed (overwriting entries with
            // the same key) and no constraints are returned.
            if (!AdHocSettings.CacheSchema)
            {
                foreach (var tbl in tablesToMeet)
                {
                    missedTables[tbl.Key] = tbl.Value;
                }

                return new Constraint[0];
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "GetConstraintsFromDiskCache");
            

            var data = ReadConstraintsData(schemaId, ref cacheMoment);

            //Get the tables that need to be scanned from the meets in the cache
            //(to determine constraints we need to scan the table tables
            //for relationships that weren't met by the cache)
            foreach (var tbl in tablesToMeet)
            {
                // Tables already in missedTables are skipped, so entries added earlier by the
                // caller are kept and Add never throws on a duplicate key.
                if (!data.TablesMet.ContainsKey(tbl.Key) && !missedTables.ContainsKey(tbl.Key))
                {
                    missedTables.Add(tbl.Key, tbl.Value);
                }
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetConstraintsFromDiskCache");
            

            //With no missed tables, only the constraints between the requested tables are returned
            if (missedTables.Count <= 0)
            {
                return data.Constraints.Where(c => tablesToMeet.ContainsKey(c.PrimaryColumn.Table.FullName) &&
                        tablesToMeet.ContainsKey(c.ForeignColumn.Table.FullName)).ToArray();
            }

            // When tables are missed, tablesToMeet is widened to the missed tables plus every
            // table in the cache, and all cached constraints are returned unfiltered, so the
            // caller can scan the missed tables and rewrite the merged result.
            foreach (var tbl in missedTables)
            {
                if (!tablesToMeet.ContainsKey(tbl.Key))
                    tablesToMeet.Add(tbl.Key, tbl.Value);
            }
            foreach (var tablesMeet in data.TablesMet)
            {
                if (!tablesToMeet.ContainsKey(tablesMeet.Key))
                    tablesToMeet.Add(tablesMeet.Key, tablesMeet.Value);
            }

            return data.Constraints;
        }
        #endregion

        #region Table list support

        /// <summary>
        /// allTablesSection picks AllTables over VisibleTables. doLock is false only when the
        /// caller already holds this section's write lock. cacheMoment follows the same rules as in
        /// ReadConstraintsData.
        /// </summary>
        private static Table[] ReadTablesData(bool allTablesSection, 
            string schemaId, bool doLock, ref DateTime cacheMoment)
        {
            Table[] tableList = null;

            try
            {
                var cacheSection = allTablesSection ? SchemaCacheSection.AllTables : SchemaCacheSection.VisibleTables;

                byte[] buffer;
                if (doLock)
                {
                    using (ReadLock(cacheSection, schemaId))
                    {
                        buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(cacheSection + "_" + schemaId);
                    }
                }
                else
                {
                    buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(cacheSection + "_" + schemaId);
                }

                using (var ms = DataCacheHelpers.GetNullableMemoryStream(buffer))
                {
                    if (ms != null)
                    {
                        var formatter = new BinaryFormatter();

                        //Check if the cache is still valid
                        cacheMoment = (DateTime)formatter.Deserialize(ms);

                        if (DateTime.UtcNow.Subtract(cacheMoment) <= AdHocSettings.SchemaCacheTimeout)
                        {
                            tableList = (Table[])formatter.Deserialize(ms);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                tableList = null;

                Log.WriteError(String.Empty, exp);
            }

            // Expired, missing or unreadable entries all become an empty list with cacheMoment set
            // to now.
            if (tableList == null)
            {
                //Nothing's in the cache, eee!
                cacheMoment = DateTime.UtcNow;
                tableList = new Table[0];
            }

            return tableList;
        }

        /// <summary>
        /// noVdsMask selects the AllTables section, otherwise VisibleTables. Calls with caching off
        /// or an empty list return without touching the cache.
        /// </summary>
        internal static void AppendTablesToDiskCache(string schemaId, List<Table> tablesToAdd, bool noVdsMask)
        {
            //Check if the schema can be cached and there are still some tables to add
            if (!AdHocSettings.CacheSchema || tablesToAdd.Count <= 0)
            {
                return;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "AppendTablesToDiskCache");
            

            try
            {
                var cacheSection = noVdsMask ? SchemaCacheSection.AllTables : SchemaCacheSection.VisibleTables;

                // The read, merge and write all happen under one write lock, so two concurrent
                // appends for the same schema cannot drop each other's tables.
                using (WriteLock(cacheSection, schemaId))
                {
                    // ReadTablesData replaces this with the stored timestamp when the entry is
                    // still valid. An append therefore does not renew the entry's age, and an
                    // expired or missing entry starts fresh from now.
                    var cacheMoment = DateTime.UtcNow;

                    //Read the table list from the cache
                    var existingTableList =
                        ReadTablesData(cacheSection == SchemaCacheSection.AllTables, schemaId, false, ref cacheMoment).
                        ToDictionary(table => table.FullName, table => table);

                    //Add the new tables to the existing list (overwriting existing)
                    foreach (var newTable in tablesToAdd)
                    {
                        // Merging by FullName lets the new table win. For example, stored {A, B}
                        // plus added {B', C} gives {A, B', C}.
                        existingTableList[newTable.FullName] = newTable;
                    }

                    //Serialize and write to disk
                    using (var ms = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(ms, cacheMoment);
                        formatter.Serialize(ms, existingTableList.Values.ToArray());

                        AdHocContext.Caches.DatabaseSchemaCache.Set(cacheSection + "_" + schemaId, ms.ToArray());
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "AppendTablesToDiskCache");

        }

        /// <summary>
        /// The noVdsMask flag selects the section, matching the one AppendTablesToDiskCache writes.
        /// </summary>
        internal static Table[] GetTablesFromDiskCache(string schemaId, string[] tablesToPull, bool noVdsMask, string[] possibleConnectionAliases)
        {
            if (!AdHocSettings.CacheSchema)
            {
                return new Table[0];
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "GetTablesFromDiskCache");
            
            var cacheSection = noVdsMask ? SchemaCacheSection.AllTables : SchemaCacheSection.VisibleTables;

            var cacheMoment = DateTime.UtcNow;
            var tableList = ReadTablesData(cacheSection == SchemaCacheSection.AllTables, schemaId, true, ref cacheMoment);

            // For the all-tables section, or when no names are requested, the whole cached list is
            // returned without name filtering.
            if (noVdsMask || tablesToPull.Length == 0)
            {
                Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetTablesFromDiskCache");
                return tableList;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetTablesFromDiskCache");
            // Cast<Table> cannot fail, because every item came from the Table[] read above; names
            // in tablesToPull that match nothing are simply absent from the result.
            return GetMatchingDatasources(tablesToPull, tableList, possibleConnectionAliases).Cast<Table>().ToArray();
        }

        #endregion

        #region Stored procedure support

        /// <summary>
        /// listOnly selects the SpLists section, otherwise SpMetadata. doLock and cacheMoment work
        /// as in ReadTablesData.
        /// </summary>
        private static StoredProcedure[] ReadSpsData(bool listOnly, string schemaId, 
            bool doLock, ref DateTime cacheMoment)
        {
            StoredProcedure[] sps = null;

            try
            {
                var cacheSection = listOnly ? SchemaCacheSection.SpLists : SchemaCacheSection.SpMetadata;

                byte[] buffer;

                if (doLock)
                {
                    using (ReadLock(cacheSection, schemaId))
                    {
                        buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(cacheSection + "_" + schemaId);
                    }
                }
                else
                {
                    buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(cacheSection + "_" + schemaId);
                }

                using (var ms = DataCacheHelpers.GetNullableMemoryStream(buffer))
                {
                    if (ms != null)
                    {
                        var formatter = new BinaryFormatter();

                        //Check if the cache is still valid
                        cacheMoment = (DateTime)formatter.Deserialize(ms);

                        if (DateTime.UtcNow.Subtract(cacheMoment) <= AdHocSettings.SchemaCacheTimeout)
                        {
                            sps = (StoredProcedure[])formatter.Deserialize(ms);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                sps = null;

                Log.WriteError(String.Empty, exp);
            }

            // Expired, missing or failed reads all become an empty array with cacheMoment set to
            // now.
            if (sps == null)
            {
                //Nothing's in the cache, eee!
                cacheMoment = DateTime.UtcNow;
                sps = new StoredProcedure[0];
            }

            return sps;
        }

        /// <summary>
        /// Same read-merge-write pattern as AppendTablesToDiskCache, applied to the SpLists or
        /// SpMetadata section.
        /// </summary>
        internal static void AppendSpsDataToDiskCache(string schemaId, bool listOnly, List<StoredProcedure> spsToAdd)
        {
            //Check if the schema can be cached and there are still some sps to add
            if (!AdHocSettings.CacheSchema || spsToAdd.Count <= 0)
            {
                return;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "AppendSpsDataToDiskCache");
            
            try
            {
                var cacheSection = listOnly ? SchemaCacheSection.SpLists : SchemaCacheSection.SpMetadata;

                using (WriteLock(cacheSection, schemaId))
                {
                    // Replaced by the stored timestamp when the existing entry is valid, so
                    // appending keeps the entry's original expiry.
                    var cacheMoment = DateTime.UtcNow;

                    //Read the sp list from the cache
                    var existingSpList =
                        ReadSpsData(listOnly, schemaId, false, ref cacheMoment).
                        ToDictionary(sp => sp.FullName, sp => sp);

                    //Add the new sps to the existing list (overwriting existing)
                    foreach (var newSp in spsToAdd)
                    {
                        // A procedure with an existing FullName is replaced by the new one; others
                        // are added.
                        existingSpList[newSp.FullName] = newSp;
                    }

                    //Serialize and write to disk
                    using (var ms = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(ms, cacheMoment);
                        formatter.Serialize(ms, existingSpList.Values.ToArray());

                        AdHocContext.Caches.DatabaseSchemaCache.Set(cacheSection + "_" + schemaId, ms.ToArray());
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "AppendSpsDataToDiskCache");
            
        }

        /// <summary>
        /// Unlike GetTablesFromDiskCache, an empty spsToPull returns an empty array here, because
        /// GetMatchingDatasources keeps only items that match a requested name.
        /// </summary>
        internal static StoredProcedure[] GetSpsListFromDiskCache(string schemaId, string[] spsToPull, string[] possibleConnectionAliases)
        {
            if (!AdHocSettings.CacheSchema)
            {
                return new StoredProcedure[0];
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "GetSpsListFromDiskCache");
            

            var cacheMoment = DateTime.UtcNow;
            var sps = ReadSpsData(true, schemaId, true, ref cacheMoment);

            
            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetSpsListFromDiskCache");
            return GetMatchingDatasources(spsToPull, sps, possibleConnectionAliases).Cast<StoredProcedure>().ToArray();
        }

        /// <summary>
        /// Matching uses exact FullName equality, not NameMatchesUserInput. Requested procedures
        /// absent from the cache are just left out, so callers must compare the result with
        /// spsToPull to find what is missing.
        /// </summary>
        internal static StoredProcedure[] GetSpsMetadataFromDiskCache(string schemaId, StoredProcedure[] spsToPull)
        {
            if (!AdHocSettings.CacheSchema)
            {
                return new StoredProcedure[0];
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "GetSpsMetadataFromDiskCache");
            

            var cacheMoment = DateTime.UtcNow;
            var sps = ReadSpsData(false, schemaId, true, ref cacheMoment);

            // The HashSet gives constant-time lookups and ignores duplicate names in spsToPull.
            var fullNamesToPull = new HashSet<string>(spsToPull.Select(sp => sp.FullName));

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetSpsMetadataFromDiskCache");
            return sps.Where(sp => fullNamesToPull.Contains(sp.FullName)).ToArray();
        }

        #endregion

        #region Invalids support

        /// <summary>
        /// Same pattern as the other readers: doLock is false only when the caller holds the
        /// InvalidsData write lock, and a miss, expired entry or error gives an empty array with
        /// cacheMoment set to now.
        /// </summary>
        private static string[] ReadInvalidsData(string schemaId, bool doLock, ref DateTime cacheMoment)
        {
            string[] invalids = null;

            try
            {
                byte[] buffer;

                if (doLock)
                {
                    using (ReadLock(SchemaCacheSection.InvalidsData, schemaId))
                    {
                        buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(SchemaCacheSection.InvalidsData + "_" + schemaId);
                    }
                }
                else
                {
                    buffer = AdHocContext.Caches.DatabaseSchemaCache.Get(SchemaCacheSection.InvalidsData + "_" + schemaId);
                }

                using (var ms = DataCacheHelpers.GetNullableMemoryStream(buffer))
                {
                    if (ms != null)
                    {
                        var formatter = new BinaryFormatter();

                        //Check if the cache is still valid
                        cacheMoment = (DateTime)formatter.Deserialize(ms);

                        if (DateTime.UtcNow.Subtract(cacheMoment) <= AdHocSettings.SchemaCacheTimeout)
                        {
                            invalids = (string[])formatter.Deserialize(ms);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                invalids = null;

                Log.WriteError(String.Empty, exp);
            }

            if (invalids == null)
            {
                //Nothing's in the cache, eee!
                cacheMoment = DateTime.UtcNow;
                invalids = new string[0];
            }

            return invalids;
        }

        /// <summary>
        /// Checks Length rather than Count because the input is an array. Caching off or an empty
        /// input returns without touching the cache.
        /// </summary>
        internal static void AppendInvalidsToDiskCache(string schemaId, string[] invalidsToAdd)
        {
            //Check if the schema can be cached and there are still some invalids to add
            if (!AdHocSettings.CacheSchema || invalidsToAdd.Length == 0)
            {
                return;
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "AppendInvalidsToDiskCache");
            
            try
            {
                // The whole read-merge-write runs under one write lock so concurrent appends are
                // not lost.
                using (WriteLock(SchemaCacheSection.InvalidsData, schemaId))
                {
                    // Replaced by the stored timestamp when the existing entry is valid, so adding
                    // invalids does not extend the entry's lifetime.
                    var cacheMoment = DateTime.UtcNow;

                    //Read the invalids list from the cache
                    var existingInvalids =
                        new HashSet<string>(ReadInvalidsData(schemaId, false, ref cacheMoment));

                    //Add the new invalids to the existing set
                    foreach (var newInvalid in invalidsToAdd)
                    {
                        existingInvalids.Add(newInvalid);
                    }

                    //Serialize and write to disk
                    using (var ms = new MemoryStream())
                    {
                        var formatter = new BinaryFormatter();
                        formatter.Serialize(ms, cacheMoment);
                        formatter.Serialize(ms, existingInvalids.ToArray());

                        AdHocContext.Caches.DatabaseSchemaCache.Set(SchemaCacheSection.InvalidsData + "_" + schemaId, ms.ToArray());
                    }
                }
            }
            catch (Exception exp)
            {
                Log.WriteError(String.Empty, exp);
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "AppendInvalidsToDiskCache");
            
        }

        /// <summary>
        /// Returns every cached invalid name for the schema unfiltered, or an empty array when
        /// caching is off or the entry is missing or expired.
        /// </summary>
        internal static string[] GetInvalidsFromDiskCache(string schemaId)
        {
            if (!AdHocSettings.CacheSchema)
            {
                return new string[0];
            }

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodCallNote, "PersistentSchemaCache", "GetInvalidsFromDiskCache");
            

            var cacheMoment = DateTime.UtcNow;
            var invalids = ReadInvalidsData(schemaId, true, ref cacheMoment);

            Log.WriteToLog(LogArea.Database, LogCommand.AddMethodExitNote, "PersistentSchemaCache", "GetInvalidsFromDiskCache");
            return invalids;
        }
        #endregion
    }
}
