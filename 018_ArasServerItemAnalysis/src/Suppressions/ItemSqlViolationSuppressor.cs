/*
 * Decides whether a violation is suppressed by delegating to a SuppressionManager.
 * CreateSuppressor builds that manager from every content manager the provider yields, copied into
 * a list, and calls UpdateSuppressedRules once before handing out the suppressor.
 */
using System.Linq;

namespace Aras.Server.ItemAnalysis.Suppressions
{
    internal sealed class ItemSqlViolationSuppressor
    {
        private readonly SuppressionManager _suppressionManager;

        internal ItemSqlViolationSuppressor(SuppressionManager suppressionManager)
        {
            _suppressionManager = suppressionManager;
        }

        public bool ShouldSuppressViolation(ViolationSuppressionContext context)
        {
            return _suppressionManager.IsSuppressedRule(context);
        }

        public static ItemSqlViolationSuppressor CreateSuppressor(SuppressionContentManagerProvider contentManagerProvider)
        {
            var manager = new SuppressionManager(contentManagerProvider.GetSuppressionManagers().ToList());
            manager.UpdateSuppressedRules();
            return new ItemSqlViolationSuppressor(manager);
        }
    }
}
