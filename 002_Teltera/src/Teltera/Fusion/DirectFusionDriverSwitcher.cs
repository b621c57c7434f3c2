/*
 * Swaps the shared AdHocContext.Driver for a direct driver for the life of a using block, and puts
 * the previous driver back on Dispose. When no underlying driver is given, the constructor keeps
 * the current context driver and no swap happens. Otherwise it copies the schema, the alias list,
 * the visibility override and a prefixed cache key from the current fusion driver onto the
 * underlying driver, then installs that driver. Dispose restores only when a swap happened,
 * because the no-swap path clears mainDriverToRestore.
 */
using System;
using Teltera.AdHoc;
using Teltera.AdHoc.Database;

namespace Teltera.Fusion
{
    /// <summary>
    /// Temporarily re-sets AdHocContext.Driver as it's called from DataExtractor
    /// </summary>
    internal class DirectFusionDriverSwitcher : IDisposable
    {
        /// <summary>
        /// Set by the first Dispose; after that, further Dispose calls do nothing and DriverToUse
        /// throws ObjectDisposedException.
        /// </summary>
        private bool disposed;
        private readonly Driver driverToUse;
        private readonly Driver mainDriverToRestore;

        /// <summary>
        /// If replacement is necessarily, returns alien driver, otherwise - AdHocContext.Driver
        /// </summary>
        internal Driver DriverToUse
        {
            get
            {
                if (disposed) throw new ObjectDisposedException(GetType().FullName);
                return driverToUse;
            }
        }

        public void Dispose()
        {
            // mainDriverToRestore is null when no swap happened, so disposing then only marks the
            // object disposed and leaves the context driver as it is.
            if (!disposed && mainDriverToRestore != null)
            {
                // Clears the visibility override that the constructor put on the underlying
                // driver, so it does not carry over past the block.
                driverToUse.VisibleDatasources = null;
                mainDriverToRestore.NoNeedToCheckLimitations = true;

                AdHocContext.Driver = mainDriverToRestore;
            }

            disposed = true;
        }

        internal DirectFusionDriverSwitcher(Driver underlyingDriver, string[] visibleDatasourcesOverride, bool schemaPullingCall)
        {
            if (!AdHocContext.DriverExists)
            {
                Log.WriteError("ERROR! DirectFusionDriverSwitcher is called without AdHocContext.Driver being initialized. Stacktrace: " + Log.GetStacktrace(), null);
                throw new Exception("Wrong call of DirectFusionDriverSwitcher. Details about error are written to log.");
            }
            mainDriverToRestore = AdHocContext.Driver;

            if (underlyingDriver == null)
            {
                if (mainDriverToRestore == null)
                {
                    Log.WriteError("ERROR! mainDriverToRestore is null. Stacktrace: " + Log.GetStacktrace(), null);
                    throw new Exception("Wrong call of DirectFusionDriverSwitcher. Details about error are written to log.");
                }

                // With no underlying driver, the current context driver is used as it is, and
                // clearing mainDriverToRestore makes Dispose skip the restore.
                driverToUse = mainDriverToRestore;
                mainDriverToRestore = null;
            }
            else
            {
                if (!(underlyingDriver is IDirectFusionDriver))
                {
                    Log.WriteError("ERROR! underlyingDriver is not IDirectFusionDriver. Stacktrace: " + Log.GetStacktrace(), null);
                    throw new Exception("Wrong call of DirectFusionDriverSwitcher. Details about error are written to log.");
                }

                var fusionDiver = mainDriverToRestore as IFusionDriverInternal;
                if (fusionDiver == null)
                {
                    Log.WriteError("ERROR! mainDriverToRestore is not IFusionDriverInternal. Stacktrace: " + Log.GetStacktrace(), null);
                    throw new Exception("Wrong call of DirectFusionDriverSwitcher. Details about error are written to log.");
                }

                driverToUse = underlyingDriver;
                // For a schema-pulling call FusionSchema stays null; otherwise the main driver's
                // DatabaseSchema is passed down.
                driverToUse.FusionSchema = schemaPullingCall ? null : mainDriverToRestore.DatabaseSchema;
                driverToUse.MainFusionDriverAllAliases = fusionDiver.GetAllConnectionAliases();
                driverToUse.NoNeedToCheckLimitations = true;
                driverToUse.VisibleDatasources = visibleDatasourcesOverride;
                // Example: a fusion SchemaCacheKey of "abc" gives the key "Sabc_".
                driverToUse.SupervisorSchemaCacheKey = string.Format("S{0}_", fusionDiver.SchemaCacheKey);
                AdHocContext.Driver = driverToUse;
            }
        }
    }  
}
