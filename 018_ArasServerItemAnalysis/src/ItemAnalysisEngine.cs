/*
 * Runs a provider's analyzers over one item model, collects the violations they report into a set
 * that drops repeats, then asks a suppressor about each violation and splits the result into
 * reported and suppressed lists. All analyzers in a run share one PropertyBag, so an earlier
 * analyzer can leave data for later ones, and the order the provider returns them in matters.
 * Suppression starts only after every analyzer has finished, and each suppression check gets a
 * fresh bag of its own. The small model classes carry the result, database column data and a
 * violation's XML location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Aras.Server.ItemAnalysis.Suppressions;

namespace Aras.Server.ItemAnalysis
{
    #region Models

    internal class ItemAnalysisResult
    {
        public IReadOnlyCollection<Violation> Violations { get; }

        public IReadOnlyCollection<Violation> SuppressedViolations { get; }

        /// <summary>
        /// True only when a violation survived suppression; suppressed ones never count.
        /// </summary>
        public bool HasVulnerability => Violations.Any();

        public ItemAnalysisResult(IReadOnlyCollection<Violation> violations, IReadOnlyCollection<Violation> suppressedViolations)
        {
            Violations = violations;
            SuppressedViolations = suppressedViolations;
        }
    }

    internal sealed class PropertyBag : Dictionary<string, object>
    {
        /// <summary>
        /// Returns null both when the key is missing and when the stored value isn't a TValue, so
        /// callers can't tell these cases apart.
        /// </summary>
        public TValue GetAs<TValue>(string key) where TValue : class
        {
            TryGetValue(key, out var value);
            return value as TValue;
        }
    }

    internal class PropertyDatabaseModel
    {
        public string ColumnName { get; }
        public bool IsTranslation { get; }

        public PropertyDatabaseModel(string columnName, bool isTranslation)
        {
            ColumnName = columnName;
            IsTranslation = isTranslation;
        }
    }

    internal class ItemDatabaseModel
    {
        public string TableName { get; }
        public IReadOnlyCollection<PropertyDatabaseModel> Properties { get; }

        /// <summary>
        /// Needs both an empty table name and no properties; a model with a table but no
        /// properties, or the reverse, is not empty.
        /// </summary>
        public bool IsEmpty => string.IsNullOrEmpty(TableName) && !Properties.Any();

        public ItemDatabaseModel(string tableName, IReadOnlyCollection<PropertyDatabaseModel> properties)
        {
            TableName = tableName;
            Properties = properties;
        }

        /// <summary>
        /// Shared instance with an empty name and an empty list, so IsEmpty is true for it.
        /// </summary>
        public static ItemDatabaseModel Empty { get; } = new ItemDatabaseModel(string.Empty, Enumerable.Empty<PropertyDatabaseModel>().ToList());
    }

    internal class ViolationLocation : IEquatable<ViolationLocation>
    {
        public XmlNode Node { get; }

        public ViolationLocation(XmlNode node)
        {
            Node = node;
        }

        public static ViolationLocation None { get; } = new ViolationLocation(null);

        public override string ToString()
        {
            return Node?.OuterXml ?? "Location isn't available";
        }

        public bool Equals(ViolationLocation other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            // Two locations with null nodes compare equal, since Equals on two nulls is true.
            return Equals(Node, other.Node);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Exact type check, so an instance of a subclass never equals a ViolationLocation even
            // with the same node.
            if (obj.GetType() != typeof(ViolationLocation))
                return false;
            return Equals((ViolationLocation) obj);
        }

        public override int GetHashCode()
        {
            // A null node hashes to 0, which agrees with Equals treating two null-node locations
            // as equal.
            return Node?.GetHashCode() ?? 0;
        }
    }

    internal class ItemAnalysisContext
    {
        /// <summary>
        /// Callback supplied by the engine's collector; every reported violation goes through it.
        /// </summary>
        private readonly Action<Violation> _reportViolation;

        /// <summary>
        /// This provides easy access to the Item XML and Item database model.
        /// </summary>
        public ItemModel Model { get; }

        /// <summary>
        /// The property bag allows one analyzer to pass or share data to subsequent analyzers.
        /// </summary>
        public PropertyBag PropertyBag { get; }

        public ItemAnalysisContext(ItemModel model, PropertyBag propertyBag, Action<Violation> reportViolation)
        {
            _reportViolation = reportViolation;
            Model = model;
            PropertyBag = propertyBag;
        }

        public void ReportViolation(Violation violation)
        {
            _reportViolation(violation);
        }
    }

    #endregion

    /// <summary>
    /// This is the entry point to analyze an item data model for security vulnerabilities.
    /// </summary>
    internal sealed class ItemAnalysisEngine
    {
        private readonly IAnalyzersProvider _analyzersProvider;
        private readonly ItemSqlViolationSuppressor _suppressor;

        internal ItemAnalysisEngine(IAnalyzersProvider analyzersProvider, ItemSqlViolationSuppressor suppressor)
        {
            if (analyzersProvider == null)
                throw new ArgumentNullException("analyzersProvider");
            if (suppressor == null)
                throw new ArgumentNullException("suppressor");

            _analyzersProvider = analyzersProvider;
            _suppressor = suppressor;
        }

        public ItemAnalysisResult AnalyzeItem(ItemModel model)
        {
            var violations = RunAnalyzers(model);
            var suppressedViolations = SuppressViolations(violations, model);
            // Except compares with Violation's own equality and also drops repeats from the
            // result.
            return new ItemAnalysisResult(violations.Except(suppressedViolations).ToList().AsReadOnly(), suppressedViolations);
        }

        private IReadOnlyCollection<Violation> SuppressViolations(ICollection<Violation> violations, ItemModel model)
        {
            // Each violation gets its own bag, so suppression checks share no data with each other
            // or with the analyzers. ToList runs every check once here, not again each time the
            // result is enumerated.
            return violations.Where(v =>
            {
                var bag = new PropertyBag();
                var context = new ViolationSuppressionContext(v, model, bag);
                return _suppressor.ShouldSuppressViolation(context);
            }).ToList();
        }

        private ICollection<Violation> RunAnalyzers(ItemModel model)
        {
            var analyzers = _analyzersProvider.GetAnalyzers();

            // One bag for the whole run: whatever an analyzer stores stays visible to every
            // analyzer after it.
            var propertyBag = new PropertyBag();
            var violationCollector = new ViolationCollector();

            foreach (var analyzer in analyzers)
            {
                // A new context for each analyzer, but all of them share the same bag and the same
                // collector.
                var context = violationCollector.CreateItemAnalysisContext(model, propertyBag);
                analyzer.Analyze(context);
            }

            return violationCollector.GetResults();
        }

        /// <summary>
        /// This class collects and de-duplicates reported violation.
        /// </summary>
        private class ViolationCollector
        {
            /// <summary>
            /// Equality and hashing come from Violation, so two reports that compare equal are
            /// stored once.
            /// </summary>
            private readonly ISet<Violation> _reportedViolations;

            public ViolationCollector()
            {
                _reportedViolations = new HashSet<Violation>();
            }

            public ItemAnalysisContext CreateItemAnalysisContext(ItemModel item, PropertyBag propertyBag)
            {
                return new ItemAnalysisContext(item, propertyBag, ReportViolation);
            }

            public ICollection<Violation> GetResults()
            {
                // Copies into a new list, so later reports can't change what the caller holds.
                return _reportedViolations.ToList();
            }

            private void ReportViolation(Violation violation)
            {
                // A violation equal to one already held is ignored, so the first report is the one
                // kept.
                if (!_reportedViolations.Contains(violation))
                {
                    _reportedViolations.Add(violation);
                }
            }
        }
    }
}
