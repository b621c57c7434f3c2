/*
 * Runs a tree of query items level by level against item storage and passes the results to a
 * result formatter. Execution starts from a root join predicate that has no parent. ProcessQuery
 * then takes each pending join from a first-in first-out queue, limits the child query to the keys
 * of the parent results already fetched, fetches the children and attaches them to their parents'
 * ChildItems. It then queues the child's own outgoing references, with the fetched results as
 * their parent collection. The shared variable storage carries "ExecutionPath" and
 * "ParentKeysProvider" between steps, so both are set before a step's conditions are resolved and
 * its fetch settings chosen. Federated item types are joined in memory on an equality property;
 * the others use a separate join-index query on "id".
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;

namespace Aras.QueryBuilder
{
    /// <summary>
    /// Root results go to the formatter as soon as they are fetched. Child batches go per parent
    /// collection through FlushChildsOf. CompleteFlush is called once, after the queue is empty.
    /// </summary>
    internal class QueryExecutor : IQueryExecutor
    {
        /// <summary>
        /// Does the actual fetching: plain item queries through ExecuteCommon and join-index
        /// queries through ExecuteJoin.
        /// </summary>
        private readonly IGetItem _getItem;
        /// <summary>
        /// Looked up by item type id to tell whether a query item is federated, which selects the
        /// join strategy.
        /// </summary>
        private readonly ICacheItemType _cacheItemType;
        /// <summary>
        /// Its DuplicateResultItem flag decides whether a child matched to several parents is
        /// cloned for each extra parent.
        /// </summary>
        private readonly BaseFormatter _resultFormatter;
        /// <summary>
        /// Shared mutable state. "ExecutionPath" is overwritten at each queued step, so every
        /// helper reads the path of the step in progress.
        /// </summary>
        private readonly VariableStorage _variableStorage;
        private readonly ILogger _logger;
        /// <summary>
        /// One queued unit of work: the join that leads into a query item, the execution path of
        /// the parent step, and the parent results whose keys restrict the child query.
        /// ParentCollection is null for the root step.
        /// </summary>
        internal class ExecuteArguments
        {
            public ExecuteArguments(JoinPredicate incomingReference, ExecutionPathVariable executionPath, ICollection<QueryResultItem> parentCollection)
            {
                IncomingReference = incomingReference;
                ExecutionPath = executionPath;
                ParentCollection = parentCollection;
            }
            public JoinPredicate IncomingReference
            {
                get;
                set;
            }
            public ExecutionPathVariable ExecutionPath { get; }
            public ICollection<QueryResultItem> ParentCollection
            {
                get;
                set;
            }
            /// <summary>
            /// Set only on the last argument queued for a parent's references. Because the queue is
            /// first-in first-out and sibling references are queued together, FlushChildsOf for
            /// that parent collection runs once every sibling reference of that parent has been
            /// processed.
            /// </summary>
            public bool FlashToResultFormatter
            {
                get;
                set;
            }
        }
        internal QueryExecutor(IGetItem getItem, ICacheItemType cacheItemType, BaseFormatter resultFormatter, VariableStorage variableStorage, ILogger logger)
        {
            _getItem = getItem;
            _cacheItemType = cacheItemType;
            _resultFormatter = resultFormatter;
            _variableStorage = variableStorage;
            _logger = logger;
        }
        /// <summary>
        /// Wraps a bare query item in a definition that has no execution path.
        /// </summary>
        public void Execute(QueryItem queryItem)
        {
            Execute(new QueryDefinition() { QueryItem = queryItem });
        }
        /// <summary>
        /// The "ExecutionPath" variable is replaced only when the definition carries a path;
        /// otherwise the value already in storage is used. The root predicate has no ParentQuery,
        /// which is how ProcessQuery recognises it.
        /// </summary>
        public void Execute(QueryDefinition queryItem)
        {
            if (queryItem.ExecutionPath != null)
            {
                _variableStorage.SetVariable("ExecutionPath", new ExecutionPathVariable(queryItem.ExecutionPath));
            }
            Execute(new JoinPredicate()
            {
                ChildQuery = queryItem.QueryItem
            });
        }
        /// <summary>
        /// Fetches with queryItem, which may carry extra select properties added for joining, but
        /// builds each result against originalQueryItem. Properties selected only for joining are
        /// passed as hidden names. Example: original selects {name, id} and the augmented item
        /// selects {name, id, source_id}, so hidden = {source_id}.
        /// </summary>
        private List<QueryResultItem> ExecuteCommon(QueryItem queryItem, QueryItem originalQueryItem)
        {
            var condition = queryItem.Condition;
            // The fetch config is chosen from the current execution path, so the caller must have
            // set that path for this step first.
            var fetchConfig = GetFetchConfig(queryItem);
            condition = ResolveCondition(queryItem, condition);
            ExecutionPathVariable executionPath = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            string[] originalQueryItemProperties = (from p in originalQueryItem.SelectProperties select p.Name).Distinct().ToArray();
            string[] hiddenPropertyNames = (from p in queryItem.SelectProperties select p.Name).Distinct().Except(originalQueryItemProperties).ToArray();
            _logger.debuglog("ProcessQuery", "ExecuteCommon, Alias:" + queryItem.Alias + ", BEFORE.");
            List<QueryResultItem> qris = (from node in _getItem.Execute(queryItem, condition, fetchConfig) select new QueryResultItem(node, originalQueryItem, executionPath, hiddenPropertyNames)).ToList();
            _logger.debuglog("ProcessQuery", "ExecuteCommon, Alias:" + queryItem.Alias + ", AFTER. Count: " + qris.Count.ToString(CultureInfo.InvariantCulture));
            return qris;
        }
        /// <summary>
        /// Same pattern as ExecuteCommon, but the extra restriction is resolved separately and sent
        /// alongside the item's own condition. fetchGroupingProperty becomes the partition of the
        /// fetch config when a fetch or offset is configured.
        /// </summary>
        private JoinInfo ExecuteJoin(QueryItem queryItem, Expression additionalRestriction, QueryItemProperty fetchGroupingProperty)
        {
            var condition = queryItem.Condition;
            var fetchConfig = GetFetchConfig(queryItem, fetchGroupingProperty);
            condition = ResolveCondition(queryItem, condition);
            additionalRestriction = ResolveCondition(queryItem, additionalRestriction);
            _logger.debuglog("ProcessQuery", "ExecuteJoin, Alias:" + queryItem.Alias + ", BEFORE.");
            JoinInfo joinInfo = _getItem.ExecuteJoinQuery(queryItem, condition, fetchConfig, additionalRestriction);
            _logger.debuglog("ProcessQuery", "ExecuteJoin, Alias:" + queryItem.Alias + ", AFTER. Count:" + joinInfo.JoinMap.Count.ToString(CultureInfo.InvariantCulture));
            return joinInfo;
        }
        internal void Execute(JoinPredicate incomingReference)
        {
            // Although named a stack, this is a queue, so query items are handled in breadth-first
            // order: every item of one level before the items of the next.
            var stack = new Queue<ExecuteArguments>();
            stack.Enqueue(new ExecuteArguments(incomingReference, _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath"), null));
            ProcessQuery(stack);
        }
        private void ProcessQuery(Queue<ExecuteArguments> stack)
        {
            // Both collections are reused across steps and cleared at the start of each child
            // step's matching.
            var resultsForFlushing = new List<QueryResultItem>();
            var duplicatesCheckedStorage = new HashSet<QueryResultItem>();
            while (stack.Count > 0)
            {
                var executeArguments = stack.Dequeue();
                JoinPredicate incomingReference = executeArguments.IncomingReference;
                QueryItem inputCurrentQueryItem = incomingReference.ChildQuery;
                bool isRootQueryItem = incomingReference.ParentQuery == null;
                if (!isRootQueryItem)
                    _variableStorage.SetVariable("ExecutionPath", executeArguments.ExecutionPath.AddPathSegment(incomingReference.ReferenceName));

                // Throws once the current path is deeper than 1024 levels.
                CheckForMaxCurrentLevel();

                // Conditions, selects and fetch settings below are changed on the clone. The input
                // item is kept as the result shape for ExecuteCommon and as the source of outgoing
                // references.
                var queryItem = inputCurrentQueryItem.Clone();
                if (isRootQueryItem)
                {
                    // Only the root merges the condition of its single incoming reference into its
                    // own condition.
                    CombineStartQueryReferenceAndRootQueryItemCondition(queryItem);
                }

                // The simple in-memory join is used when the current, parent or child item type is
                // federated.
                var useSimpleJoin = UseSimpleJoin(inputCurrentQueryItem, incomingReference);

                Dictionary<string, List<string>> parentIds = null;
                if (!isRootQueryItem)
                {
                    // parentKeys is a lazy LINQ query over the parent results. It is enumerated
                    // again at each use below (dictionary, ToList, Any) and by any reader of the
                    // ParentKeysProvider. The provider is stored before conditions are resolved.
                    var parentKey = GetParentPropertyName(incomingReference);
                    var parentKeys =
                        executeArguments
                        .ParentCollection.Select(i => i[parentKey])
                        .Distinct()
                        ;

                    _variableStorage.SetVariable("ParentKeysProvider", new ParentKeysProvider(parentKeys, incomingReference, executeArguments.ExecutionPath.GetPathSegments()));

                    if (useSimpleJoin)
                    {
                        // Each non-empty parent key maps to itself, so a child matches the parents
                        // whose key equals its child key. For example, keys {"A", "", null} give
                        // {"A": ["A"]}.
                        parentIds = parentKeys
                            .Where(key => !string.IsNullOrEmpty(key))
                            .ToDictionary(i => i, i => new List<string> { i });
                    }
                    else
                    {
                        // For non-federated joins, a join-index query fetches child ids restricted
                        // to parents whose key (here "id") is in the parent key list. It returns
                        // child-id/parent-id pairs.
                        var joinRecords =
                                    GetNonfederatedJoinIndex(
                                        inputCurrentQueryItem,
                                        incomingReference,
                                        new InExpression(
                                            new Property(
                                                new QueryItemProperty()
                                                {
                                                    Name = parentKey,
                                                    QueryItem = incomingReference.ParentQuery
                                                }),
                                            parentKeys.ToList())
                                        )
                                        .JoinMap;

                        // Groups the pairs by child id. For example, (c1,p1), (c1,p2), (c2,p1)
                        // gives {c1: [p1, p2], c2: [p1]}, so one child can belong to several
                        // parents.
                        parentIds = joinRecords.Select(node => new
                        {
                            id = node.ItemId,
                            parentId = node.ParentId
                        }).GroupBy(i => i.id).ToDictionary(i => i.Key, i => i.Select(ci => ci.parentId).ToList());
                    }

                    // The child query is restricted to child keys found in parentIds. For
                    // non-federated items the child key is "id", so this is the id list from the
                    // join index.
                    var property = new Property(new QueryItemProperty() { Name = GetChildPropertyName(incomingReference), QueryItem = inputCurrentQueryItem });
                    var additionalRestriction =
                        new InExpression(property, parentIds.Keys);
                    if (useSimpleJoin)
                    {
                        // Empty and null parent keys are kept out of the IN list. When any exist,
                        // the child condition is widened to also match children whose key is empty
                        // or null. The item's own condition is kept and ANDed in.
                        var additionalExpression =
                            new OrExpression
                            {
                                additionalRestriction,
                            };
                        if (parentKeys.Any(key => string.IsNullOrEmpty(key)))
                        {
                            additionalExpression.Add(new EqualExpression(property, new Constant(string.Empty)));
                            additionalExpression.Add(new NullExpression(property));
                        }
                        queryItem.Condition = new AndExpression
                        {
                            queryItem.Condition,
                            additionalExpression
                        };
                    }
                    else
                    {
                        // The item's own condition is replaced by the id list, because the
                        // join-index query already ran against a clone carrying that condition.
                        queryItem.Condition = additionalRestriction;
                    }
                }

                if (!useSimpleJoin && !isRootQueryItem)
                {
                    // Fetch and offset settings are cleared for non-federated child steps. They
                    // were applied, partitioned by the parent id, in the join-index query, so
                    // GetFetchConfig finds none here.
                    queryItem.FetchOffsetConfiguration = new List<FetchOffsetConfiguration>();
                }

                // Each outgoing reference's parent-side key is added to the selects, so the next
                // level can read it from these results. These names stay hidden unless the input
                // item selected them.
                var references = GetRelationships(inputCurrentQueryItem);
                var parentProperties = references.Select(GetParentPropertyName).Distinct().Where(p => !string.IsNullOrEmpty(p));
                foreach (var property in parentProperties)
                {
                    queryItem.SelectProperties.Add(new QueryItemProperty { Name = property, QueryItem = inputCurrentQueryItem });
                }
                if (!isRootQueryItem)
                {
                    // The child key is selected so the matching below can read result[childKey].
                    queryItem.SelectProperties.Add(new QueryItemProperty { Name = GetChildPropertyName(incomingReference), QueryItem = inputCurrentQueryItem });
                }
                
                if (isRootQueryItem)
                {
                    // The root gets a provider with no parent keys.
                    _variableStorage.SetVariable("ParentKeysProvider", new ParentKeysProvider(null, incomingReference, executeArguments.ExecutionPath.GetPathSegments()));
                }

                List<QueryResultItem> queryResults = ExecuteCommon(queryItem, inputCurrentQueryItem);

                // The parent's flush still happens when this was its last reference. This item's
                // own references are not queued, so its descendants are not fetched.
                if (queryResults.Count <= 0)
                {
                    if (executeArguments.FlashToResultFormatter)
                        _resultFormatter.FlushChildsOf(executeArguments.ParentCollection);
                    continue;
                }

                if (!isRootQueryItem)
                {
                    var parentKey = GetParentPropertyName(incomingReference);
                    var childKey = GetChildPropertyName(incomingReference);
                    // Parents are grouped by key with null mapped to "", so null-key and empty-key
                    // parents share one group.
                    var parents = executeArguments
                                    .ParentCollection
                                    ?.GroupBy(i => i[parentKey] ?? string.Empty)
                                    .ToDictionary(i => i.Key, i => i.ToList());

                    duplicatesCheckedStorage.Clear();
                    resultsForFlushing.Clear();
                    foreach (var result in queryResults)
                    {
                        var childId = result[childKey];
                        // Every child returned here is expected to be a key of parentIds and of
                        // the parent groups, because the IN restriction only returns such
                        // children; a federated child with an empty or null key goes to the
                        // parents whose key is empty or null (both grouped as empty).
                        foreach (var parentId in string.IsNullOrEmpty(childId) && useSimpleJoin ? parents.Keys.Where(string.IsNullOrEmpty).ToList() : parentIds[childId])
                        {
                            // Attaches the child to every parent in each matched group. When
                            // DuplicateResultItem is on, the first attachment uses the fetched
                            // result and each later one gets a clone, which is collected for
                            // flushing. Example: child c matched to p1 and p2, so p1 receives c
                            // and p2 receives a clone c'.
                            foreach (var parent in parents[parentId])
                            {
                                var child = result;
                                if (_resultFormatter.DuplicateResultItem)
                                {
                                    if (duplicatesCheckedStorage.Contains(child))
                                    {
                                        child = result.Clone();

                                        resultsForFlushing.Add(child);
                                    }
                                    else
                                    {
                                        duplicatesCheckedStorage.Add(child);
                                    }
                                }

                                parent.ChildItems.Add(child);
                            }
                        }
                    }

                    if (_resultFormatter.DuplicateResultItem)
                    {
                        // Clones are appended to queryResults, so they become parents in the next
                        // level's steps and receive their own children.
                        queryResults.AddRange(resultsForFlushing);
                        _logger.debuglog("ProcessQuery", "New Query Result Items Count: " + resultsForFlushing.Count.ToString(CultureInfo.InvariantCulture));
                    }

                    if (executeArguments.FlashToResultFormatter)
                        _resultFormatter.FlushChildsOf(executeArguments.ParentCollection);
                }
                else
                {
                    // Root results are flushed right away, and the container the formatter returns
                    // is kept on each result.
                    foreach (var queryResult in queryResults)
                    {
                        var result = _resultFormatter.FlushRoot(queryResult);
                        queryResult.ItemContainer = result;
                    }
                }

                foreach (var reference in references)
                {
                    // Each outgoing reference is queued with this step's path and all results,
                    // clones included, as its parent collection.
                    stack.Enqueue(new ExecuteArguments(reference, _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath"), queryResults));
                }
                if (references.Any())
                {
                    // Marks the last reference queued for this item, so the flush happens after
                    // all its child steps.
                    stack.Last().FlashToResultFormatter = true;
                }
            }
            _logger.debuglog("CompleteFlush", _resultFormatter.GetType().FullName + ", BEFORE.");
            // Runs once, after every queued step has been processed.
            _resultFormatter.CompleteFlush();
            _logger.debuglog("CompleteFlush", _resultFormatter.GetType().FullName + ", AFTER.");
        }

        /// <summary>
        /// A root with no incoming references keeps its condition, and more than one incoming
        /// reference throws. Otherwise the single reference's condition is ANDed with the item's
        /// condition, or used alone when either side is null. Example: item X with reference null
        /// gives X.
        /// </summary>
        private static void CombineStartQueryReferenceAndRootQueryItemCondition(QueryItem rootItem)
        {
            if (rootItem.IncomingReferences == null || !rootItem.IncomingReferences.Any())
                return;
            if (rootItem.IncomingReferences.Count != 1)
                throw new InvalidOperationException();

            var startReferenceCondition = rootItem.IncomingReferences[0].Condition;
            var selectedItemCondition = rootItem.Condition;

            rootItem.Condition = selectedItemCondition != null && startReferenceCondition != null
                ? new AndExpression { selectedItemCondition, startReferenceCondition }
                : selectedItemCondition ?? startReferenceCondition;
        }

        /// <summary>
        /// Each federated check is an item type cache lookup. In ProcessQuery the current item is
        /// also the predicate's child, so that item is checked twice.
        /// </summary>
        private bool UseSimpleJoin(QueryItem currentQueryItem, JoinPredicate joinPredicate)
        {
            if (IsItemFederated(currentQueryItem)
                || (joinPredicate?.ParentQuery != null && IsItemFederated(joinPredicate.ParentQuery))
                || (joinPredicate?.ChildQuery != null && IsItemFederated(joinPredicate.ChildQuery)))
            {
                return true;
            }
            return false;
        }

        private string GetParentPropertyName(JoinPredicate predicate)
        {
            return GetItemPropertyName(predicate, predicate.ParentQuery);
        }

        private string GetChildPropertyName(JoinPredicate predicate)
        {
            return GetItemPropertyName(predicate, predicate.ChildQuery);
        }

        /// <summary>
        /// Returns null for a missing query item, as with the root's parent. Non-federated joins
        /// always use "id". Federated joins need the reference condition to be one EqualExpression
        /// of properties, and the operand belonging to queryItem gives the name. For example,
        /// Parent.code = Child.parent_code gives "code" for the parent and "parent_code" for the
        /// child. A non-property first operand throws even if the second would match.
        /// </summary>
        private string GetItemPropertyName(JoinPredicate predicate, QueryItem queryItem)
        {
            if (queryItem is null)
                return null;

            if (!UseSimpleJoin(queryItem, predicate))
                return "id";

            var equalExpression = predicate.Condition as EqualExpression;
            if (equalExpression == null)
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }

            QueryItemProperty firstParentProperty = (equalExpression.FirstOperand as Property)?.QueryItemProperty;
            if (firstParentProperty == null)
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }
            if (firstParentProperty.QueryItem.Equals(queryItem))
                return firstParentProperty.Name;

            QueryItemProperty secondParentProperty = (equalExpression.SecondOperand as Property)?.QueryItemProperty;
            if (secondParentProperty == null)
            {
                throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
            }
            if (secondParentProperty.QueryItem.Equals(queryItem))
                return secondParentProperty.Name;

            throw new NotSupportedException("The complex conditions for Query Items of Federated Item Types are not supported");
        }

        /// <summary>
        /// Builds a clone selecting only "id" and uses the parent query's id as the grouping
        /// property. The parent restriction is ANDed with the reference condition only when that
        /// condition is non-null; otherwise no extra restriction is passed.
        /// </summary>
        internal JoinInfo GetNonfederatedJoinIndex(QueryItem currentQueryItem, JoinPredicate joinPredicate, Expression parentRestriction)
        {
            var joinKeysQueryItem = currentQueryItem.Clone();
            joinKeysQueryItem.SelectProperties = new HashSet<QueryItemProperty> { new QueryItemProperty { Name = "id", QueryItem = currentQueryItem } };
            var indexFetchProperty = joinPredicate != null ? new QueryItemProperty { Name = "id", QueryItem = joinPredicate.ParentQuery } : null;
            var additionalRestriction = joinPredicate?.Condition != null ? new AndExpression { parentRestriction, joinPredicate.Condition } : null;

            return ExecuteJoin(joinKeysQueryItem, additionalRestriction, indexFetchProperty);
        }

        /// <summary>
        /// Federated means the cached item type for ItemTypeId has ImplementationType.Federated. A
        /// null item throws.
        /// </summary>
        private bool IsItemFederated(QueryItem currentQueryItem)
        {
            if (currentQueryItem is null)
                throw new ArgumentNullException(nameof(currentQueryItem));

            return _cacheItemType.GetItemTypeFromCache(CriteriaType.ById, currentQueryItem.ItemTypeId).ImplementationType == ImplementationType.Federated;
        }

        private void CheckForMaxCurrentLevel()
        {
            if (_variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath").GetCurrentLevel() > 1024)
            {
                throw new InvalidOperationException("Level more than " + 1024.ToString(CultureInfo.InvariantCulture) + " is not supported. Please, contact your administrator.");
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ExecutionPath")]
        private Expression ResolveCondition(QueryItem queryItem, Expression condition)
        {
            var result = condition;
            switch (condition?.GetType().Name)
            {
                case "AndExpression":
                    // Each group is rebuilt into a fresh group of the same kind, with every member
                    // resolved.
                    result = (condition as AndExpression).Aggregate(new AndExpression() as GroupExpression, (r, exp) =>
                    {
                        r.Add(ResolveCondition(queryItem, exp));
                        return r;
                    });
                    break;
                case "OrExpression":
                    result = (condition as OrExpression).Aggregate(new OrExpression() as GroupExpression, (r, exp) =>
                    {
                        r.Add(ResolveCondition(queryItem, exp));
                        return r;
                    });
                    break;
                case "NotExpression":
                    result = new NotExpression(
                        ResolveCondition(queryItem, (condition as NotExpression)?.Expression));
                    break;
                case "EqualExpression":
                case "NotEqualExpression":
                case "GreaterExpression":
                case "LessExpression":
                case "GreaterOrEqualExpression":
                case "LessOrEqualExpression":
                case "LikeExpression":
                    var expression = condition as BinaryExpression;
                    expression = InlineRefIdPropertyValue(expression, queryItem);
                    result = expression;
                    var firstOp = expression.FirstOperand;
                    var secondOp = expression.SecondOperand;
                    var leftExecPathVariable = GetAsExecutionPathVariable(firstOp, queryItem);
                    var rightExecPathVariable = GetAsExecutionPathVariable(secondOp, queryItem);
                    var leftConst = GetAsConst(firstOp);
                    var rightConst = GetAsConst(secondOp);
                    // Two path properties throw. So does a path property compared with anything
                    // but a constant.
                    if (leftExecPathVariable != null || rightExecPathVariable != null)
                    {
                        if (leftExecPathVariable != null && rightExecPathVariable != null)
                            throw new NotSupportedException("Cant compare two execution path variables");

                        bool isEqual;
                        if (leftExecPathVariable != null && rightConst != null)
                        {
                            isEqual = leftExecPathVariable.IsEquals(rightConst);
                        }
                        else if (rightExecPathVariable != null && leftConst != null)
                        {
                            isEqual = rightExecPathVariable.IsEquals(leftConst);
                        }
                        else
                        {
                            throw new NotSupportedException("Invalid execution path comparison");
                        }

                        switch (condition.GetType().Name)
                        {
                            case "EqualExpression":
                                result = isEqual ? new TrueExpression() : new FalseExpression() as Expression;
                                break;
                            case "NotEqualExpression":
                                result = isEqual ? new FalseExpression() : new TrueExpression() as Expression;
                                break;
                            default:
                                throw new NotSupportedException("Not supported expression type for ExecutionPath variable comparison");
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Replaces `QB_query_reference_ref_id` IOM property queries with query path values
        /// </summary>
        private BinaryExpression InlineRefIdPropertyValue(BinaryExpression expression, QueryItem queryItem)
        {
            // Each operand that is the "QB_query_reference_ref_id" property becomes a constant
            // holding the last path segment. That is the current path for the resolved item, else
            // the path minus its last segment. Example: path [r1, r2] gives "r2" for the own item
            // and "r1" otherwise. An empty path gives a null constant. A new expression is built
            // only when something was replaced.
            var hasReplacement = false;
            var firstOp = expression.FirstOperand;
            var secondOp = expression.SecondOperand;
            {
                var property = firstOp as Property;
                if (property != null && property.QueryItemProperty.Name.Equals("QB_query_reference_ref_id", StringComparison.Ordinal))
                {
                    hasReplacement = true;
                    var lastSegmentOfPath = GetExecutionPathVariable(queryItem, property.QueryItemProperty.QueryItem).GetPathSegments().LastOrDefault();
                    firstOp = new Constant(lastSegmentOfPath);
                }
            }
            {
                var property = secondOp as Property;
                if (property != null && property.QueryItemProperty.Name.Equals("QB_query_reference_ref_id", StringComparison.Ordinal))
                {
                    hasReplacement = true;
                    var lastSegmentOfPath = GetExecutionPathVariable(queryItem, property.QueryItemProperty.QueryItem).GetPathSegments().LastOrDefault();
                    secondOp = new Constant(lastSegmentOfPath);
                }
            }
            if (hasReplacement)
                return ReplaceExpressionArguments(expression, firstOp, secondOp);
            return expression;
        }

        /// <summary>
        /// Rebuilds the same comparison type with new operands; any other type throws.
        /// </summary>
        internal static BinaryExpression ReplaceExpressionArguments(BinaryExpression expression, Value left, Value right)
        {
            switch (expression.GetType().Name)
            {
                case "EqualExpression": return new EqualExpression(left, right);
                case "NotEqualExpression": return new NotEqualExpression(left, right);
                case "GreaterExpression": return new GreaterExpression(left, right);
                case "LessExpression": return new LessExpression(left, right);
                case "GreaterOrEqualExpression": return new GreaterOrEqualExpression(left, right);
                case "LessOrEqualExpression": return new LessOrEqualExpression(left, right);
                case "LikeExpression": return new LikeExpression(left, right);
            }
            throw new NotSupportedException("Not supported expression type: " + expression.GetType().Name);
        }

        /// <summary>
        /// Gives null for anything that is not a Constant.
        /// </summary>
        private static string GetAsConst(Value value)
        {
            return (value as Constant)?.Value;
        }

        /// <summary>
        /// Only a property named "QB_query_reference_path" counts; anything else returns null and
        /// is treated as an ordinary comparison.
        /// </summary>
        private ExecutionPathVariable GetAsExecutionPathVariable(Value firstOp, QueryItem queryItem)
        {
            QueryItemProperty firstParentProperty = (firstOp as Property)?.QueryItemProperty;
            if (!string.Equals(firstParentProperty?.Name, "QB_query_reference_path", StringComparison.Ordinal))
                return null;
            return GetExecutionPathVariable(queryItem, firstParentProperty.QueryItem);
        }

        /// <summary>
        /// A property of the item being resolved gets the full current path; any other item gets
        /// the path with its last segment dropped. Example: [a, b, c] gives [a, b], and an empty
        /// path stays empty.
        /// </summary>
        private ExecutionPathVariable GetExecutionPathVariable(QueryItem contextQueryItem, QueryItem propertyQueryItem)
        {
            var isCurrentItemType = propertyQueryItem.Equals(contextQueryItem);
            var executionPathValue = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            if (isCurrentItemType)
                return executionPathValue;
            var list = executionPathValue.GetPathSegments().ToList();
            return new ExecutionPathVariable(list.Take(list.Count() - 1));
        }

        /// <summary>
        /// Picks the item's first fetch-offset config that matches this step. It matches when its
        /// RefId equals the last path segment, or when it has no RefId and its path equals the
        /// current path. Example: path [a, b] matches RefId "b". With no match, fetch and offset
        /// stay null and no partition is set.
        /// </summary>
        private GetItemFetchConfiguration GetFetchConfig(QueryItem queryItem, QueryItemProperty groupingProperty = null)
        {
            var executionPathValue = _variableStorage.GetVariable<ExecutionPathVariable>("ExecutionPath");
            string refId = executionPathValue.GetPathSegments().LastOrDefault() ?? string.Empty;
            var fetchOffsetConfig = queryItem.FetchOffsetConfiguration?.FirstOrDefault(config =>
                (!string.IsNullOrEmpty(config.RefId) && config.RefId.Equals(refId, StringComparison.Ordinal))
                || (string.IsNullOrEmpty(config.RefId) && executionPathValue.IsEquals(config.ExecutionPath))
            );

            var fetch = fetchOffsetConfig?.Fetch;
            var offset = fetchOffsetConfig?.Offset;

            return new GetItemFetchConfiguration
            {
                Fetch = fetch,
                Offset = offset,
                Partition = fetch.HasValue || offset.HasValue ? groupingProperty : null,
            };
        }

        /// <summary>
        /// One join predicate per outgoing reference, using the input item as ParentQuery, which
        /// GetItemPropertyName compares with Equals. A reference from an item to itself throws.
        /// </summary>
        private static List<JoinPredicate> GetRelationships(QueryItem queryItem)
        {
            var joinPredicates = new List<JoinPredicate>();
            foreach (QueryReference queryReference in queryItem.OutgoingReferences)
            {
                QueryItem childQueryItem = queryReference.ChildQueryItem;
                if (queryItem.Equals(childQueryItem))
                    throw new NotSupportedException("Query item can not be joined to self.");
                joinPredicates.Add(new JoinPredicate
                {
                    ParentQuery = queryItem,
                    ReferenceName = queryReference.RefId,
                    ChildQuery = childQueryItem,
                    Condition = queryReference.Condition
                });
            }
            return joinPredicates;
        }
    }
}
