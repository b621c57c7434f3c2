/*
 * Abstract source of suppression content managers; CreateSuppressor enumerates it once to build
 * its SuppressionManager.
 */
using System.Collections.Generic;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    internal abstract class SuppressionContentManagerProvider
    {
        public abstract IEnumerable<ISuppressionContentManager> GetSuppressionManagers();
    }
}
