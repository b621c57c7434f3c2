/*
 * Runs query-builder queries through the server's internal get-item proxy by turning a QueryItem
 * and a condition Expression into an AML get item. Execute sends that item and hands the result
 * XML to a formatter. ExecuteJoinQuery instead attaches a GetItemEventsHandler to the proxy's
 * QueryBuilt and QueryExecuted events for the length of the call. For the matching query, the
 * handler joins an external item type's table, adds the external filter to the SQL WHERE
 * conditions, and records item/parent id pairs from the result set. A per-query GUID attribute
 * lets the handlers ignore other get-item calls raised on the same proxy, and the count-property
 * subclasses abort from a hook to keep the built SQL data.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using Aras.IOM;
using Aras.QueryBuilder.Formatters;
using Aras.Server.Core;

namespace Aras.QueryBuilder.GetItemProxy
{
    /// <summary>
    /// Holds the state for one ExecuteJoinQuery call: the query's validation GUID, the optional
    /// external filter and its item type, and the JoinInfo that is filled when the query runs. Its
    /// two delegates are attached to the proxy events only while that call lasts.
    /// </summary>
    internal class GetItemEventsHandler
    {
        /// <summary>
        /// Prefix for joined-table aliases; AddJoin appends the current FK table count, so the
        /// first join in an empty QueryDataInfo is aliased qb$join$fk0.
        /// </summary>
        internal const string JoinFkPrefix = "qb$join$fk";
        private readonly ServerCoreObjects serverCoreObjects;

        private readonly QueryItem queryItem;
        private readonly string queryValidationAttributeValue;
        private readonly ItemTypeInfo externalItemType;
        private readonly Item externalItemFilter;

        /// <summary>
        /// AML attribute stamped onto the query so the handlers can tell their own query from any
        /// other get-item call the proxy raises events for.
        /// </summary>
        private const string queryValidationAttributeName = "queryValidationUuid";

        internal JoinInfo Result { get; }
        internal GetItemInternal.QueryBuiltDelegate ItemProxyOnQueryBuilt { get; }
        internal GetItemInternal.QueryExecutedDelegate ItemProxyOnQueryExecuted { get; }

        internal GetItemEventsHandler(Item query, QueryItem queryItem, Item externalItemFilter, ServerCoreObjects serverCoreObjects)
        {
            this.serverCoreObjects = serverCoreObjects;
            this.queryItem = queryItem;
            Result = new JoinInfo();
            this.externalItemFilter = externalItemFilter;

            // The external filter must carry a typeId attribute, which ExecuteJoinQuery checks
            // before creating the handler. A null filter leaves externalItemType null, and the
            // query-built handler then adds no join.
            externalItemType = externalItemFilter == null ? null : serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ById, externalItemFilter.getAttribute("typeId"));
            // Each handler gets a fresh GUID on its query item, so it reacts only to the query it
            // was created for.
            queryValidationAttributeValue = Guid.NewGuid().ToString();
            query.setAttribute(queryValidationAttributeName, queryValidationAttributeValue);
            // The delegates are created once and kept in properties so that the same instances can
            // be added to the proxy events and later removed.
            ItemProxyOnQueryBuilt = ItemProxyOnQueryBuiltHandler;
            ItemProxyOnQueryExecuted = ItemProxyOnQueryExecutedHandler;
        }

        /// <summary>
        /// Adds the external type's table to the FROM clause as a cross join ("ON 1 = 1") and
        /// registers its alias as an FK table. It also selects that table's id column under the
        /// alias from GetJoinedIdPropertyAlias, so the executed handler can read it back. The real
        /// link between the two tables has to come from the WHERE condition built in
        /// HandleExternalItemFilter. Returns the table alias.
        /// </summary>
        private string AddJoin(IDatabase database, IPermissions permissions, QueryDataInfo queryDataInfo, ItemTypeInfo itemType, ITableStatementProvider tableStatementProvider, bool ignorePermissions)
        {
            var tableStatement = tableStatementProvider.GetTableStatement(itemType, queryDataInfo);
            // The alias is taken from the count before AppendFkTable runs: with two FK tables
            // already present it is qb$join$fk2, and registering it raises the count for any later
            // join.
            var asPostfix = JoinFkPrefix + queryDataInfo.FkTables.Count;
            queryDataInfo.AppendFkTable(asPostfix, asPostfix, itemType);

            var joinStatement = new StringBuilder();
            joinStatement.Append(" JOIN ");
            joinStatement.Append(tableStatement);
            joinStatement.Append(" ");
            joinStatement.Append(asPostfix);
            joinStatement.Append(" ON 1 = 1");
            // The same join text goes both into the FROM clause builder and into the
            // JoinStatements list.
            queryDataInfo.FromTables.Append(joinStatement);
            queryDataInfo.JoinStatements.Add(joinStatement.ToString());

            var propertyAlias = GetJoinedIdPropertyAlias(itemType);
            var idProperty = itemType.GetProperty(serverCoreObjects.CacheProperties, "id");
            var selectedColumnInfo = new SelectedColumnInfo(idProperty);
            // The id property's own SQL builder adds the joined id column under propertyAlias,
            // which ItemProxyOnQueryExecutedHandler later reads from the result set.
            idProperty.GetSqlQueryBuilderInstance().PopulateQueryDataInfo(asPostfix, propertyAlias, queryDataInfo, ignorePermissions, selectedColumnInfo, serverCoreObjects.CacheItemType, serverCoreObjects.CacheProperties, database, null, permissions);

            return asPostfix;
        }

        /// <summary>
        /// Spaces in the type name become underscores, so type "Part BOM" gives Part_BOM$id. The
        /// same method is used when the column is read back, so both sides agree.
        /// </summary>
        private static string GetJoinedIdPropertyAlias(ItemTypeInfo itemType)
        {
            return itemType.Name.Replace(" ", "_") + "$id";
        }

        /// <summary>
        /// Acts only when both the item type id and the GUID attribute on the incoming AML match,
        /// each compared case-insensitively, so nested or unrelated get-item calls pass through
        /// unchanged.
        /// </summary>
        private void ItemProxyOnQueryBuiltHandler(GetItemInternal sender, QueryBuiltEventArgs args)
        {
            var sameTypeId = string.Equals(queryItem.ItemTypeId, args.ItemTypeInfo.Id, StringComparison.OrdinalIgnoreCase);
            var sameQueryValidationAttributeValue = String.Equals(queryValidationAttributeValue, args.InDom.GetAttribute(queryValidationAttributeName), StringComparison.OrdinalIgnoreCase);
            if (!sameTypeId || !sameQueryValidationAttributeValue)
            {
                return;
            }
            HandleExternalItemFilter(sender, args);
        }

        /// <summary>
        /// Extension point that runs after the external filter's WHERE condition and partition
        /// property are in place; the base does nothing.
        /// </summary>
        protected virtual void HandleExternalItemFilterHook(QueryDataInfo queryDataInfo)
        {
        }

        /// <summary>
        /// Joins the external type's table, then turns the external filter AML into a SQL
        /// condition. The parser resolves properties of both the queried type and the joined type,
        /// using the join alias for the joined one. The result is appended to the WHERE conditions.
        /// </summary>
        private void HandleExternalItemFilter(GetItemInternal sender, QueryBuiltEventArgs args)
        {
            if (externalItemFilter == null)
            {
                return;
            }
            // Type info of the queried item type, as opposed to externalItemType, which describes
            // the joined one.
            var itemTypeInfo = serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ById, queryItem.ItemTypeId);
            var queryDataInfo = args.QueryDataInfo;
            var tablePostfix = AddJoin(serverCoreObjects.DbInnDatabase, serverCoreObjects.Permissions, queryDataInfo, externalItemType, args.TableStatementProvider, args.IgnorePermissions);
            var condition = sender.GetCondition(externalItemFilter?.node, " AND ", queryDataInfo, args.IgnorePermissions,
                new ExtendedPropertyNodeParser(
                    serverCoreObjects.DbInnDatabase.InnDatabase,
                    itemTypeInfo,
                    serverCoreObjects.CacheProperties,
                    serverCoreObjects.I18NHelper,
                    externalItemType,
                    serverCoreObjects.XProperties.GetAllowedXProperties(itemTypeInfo.Id, true),
                    serverCoreObjects.XProperties.GetAllowedXProperties(externalItemType.Id, true),
                    tablePostfix)

                );
            // A partition name is qualified with the join alias, so fetchPartition "name" under
            // alias qb$join$fk0 gives qb$join$fk0.name. Without the attribute the property is set
            // to an empty string.
            var fetchPartitionProperty = string.Empty;
            var partitionPropertyName = externalItemFilter?.getAttribute("fetchPartition");
            if (!string.IsNullOrEmpty(partitionPropertyName))
            {
                fetchPartitionProperty = tablePostfix + "." + partitionPropertyName;
            }
            queryDataInfo.FetchPartitionProperty = fetchPartitionProperty;

            // The condition is added before the hook runs, so a subclass sees the fully prepared
            // queryDataInfo.
            queryDataInfo.WhereConditions.Add(condition);
            HandleExternalItemFilterHook(queryDataInfo);
        }

        /// <summary>
        /// For the matching query only, walks the whole result set and records each row's id. When
        /// an external filter was joined, it also records the joined table's id as ParentId. It
        /// then rewinds the cursor.
        /// </summary>
        private void ItemProxyOnQueryExecutedHandler(GetItemInternal sender, QueryExecutedEventArgs args)
        {
            var sameTypeId = String.Equals(queryItem.ItemTypeId, args.ItemType.Id, StringComparison.OrdinalIgnoreCase);
            var sameQueryValidationAttributeValue = String.Equals(queryValidationAttributeValue, args.InDom.GetAttribute(queryValidationAttributeName), StringComparison.OrdinalIgnoreCase);
            if (!sameTypeId || !sameQueryValidationAttributeValue)
            {
                return;
            }

            // Cleared first so that a repeated execution for the same handler does not pile up
            // rows from an earlier one.
            Result.JoinMap.Clear();
            var parentIdPropertyAlias = externalItemFilter != null ? GetJoinedIdPropertyAlias(externalItemType) : null;
            var resultSet = args.ResultSet;
            while (!resultSet.Eof)
            {
                var itemId = Aras.VisualBasic.CompilerServices.Conversions.ToString(resultSet["id"]);
                // Without an external filter there is no joined id column, so ParentId stays null.
                var parentId = parentIdPropertyAlias != null ? Aras.VisualBasic.CompilerServices.Conversions.ToString(resultSet[parentIdPropertyAlias]) : null;
                Result.JoinMap.Add(new JoinRecord {ItemId = itemId, ParentId = parentId});
                resultSet.MoveNext();
            }

            // Rewinds the cursor so that whatever reads the result set after this event starts
            // again at the first row.
            resultSet.MoveFirst();
        }
    }

    /// <summary>
    /// Count-property variant: it captures the prepared QueryDataInfo and throws
    /// CountPropertyException from inside the QueryBuilt handler, which interrupts the get-item
    /// call. Whoever catches the exception can then read LastQueryDataInfo.
    /// </summary>
    internal class GetItemEventsHandlerCountProperty : GetItemEventsHandler
    {
        internal QueryDataInfo LastQueryDataInfo { get; private set; }

        internal GetItemEventsHandlerCountProperty(Item query, QueryItem queryItem, Item externalItemFilter, ServerCoreObjects serverCoreObjects) : base(query, queryItem, externalItemFilter, serverCoreObjects)
        {
        }

        /// <summary>
        /// This hook is reached only when an external filter exists; without one nothing is
        /// captured and nothing is thrown.
        /// </summary>
        protected override void HandleExternalItemFilterHook(QueryDataInfo queryDataInfo)
        {
            LastQueryDataInfo = queryDataInfo;
            throw new CountPropertyException("A tricky approach to abort Get Item execution and to keep generated query data for further usage.");
        }
    }

    /// <summary>
    /// GetItem variant for count properties: it swaps in the capturing events handler and tags the
    /// generated query with the given parent ids.
    /// </summary>
    internal class GetItemCountProperty : GetItem
    {
        private GetItemEventsHandlerCountProperty _getItemEventsHandlerCountProperty;
        private IEnumerable<string> _parentIds;

        internal GetItemCountProperty(Innovator innovator, GetItemInternal getItemProxy, BaseFormatter formatter, CacheProperties cacheProperties, ServerCoreObjects serverCoreObjects, ICallContextInternal callContext, VariableStorage variableStorage, IEnumerable<string> parentIds) : base(innovator, getItemProxy, formatter, cacheProperties, serverCoreObjects, callContext, variableStorage)
        {
            _parentIds = parentIds;
        }

        /// <summary>
        /// Reads the handler made by CreateEventsHandler, so it can only be used after
        /// ExecuteJoinQuery has created one.
        /// </summary>
        internal QueryDataInfo LastQueryDataInfo => _getItemEventsHandlerCountProperty.LastQueryDataInfo;

        protected override GetItemEventsHandler CreateEventsHandler(Item query, QueryItem queryItem, Item externalItemFilter)
        {
            // Kept in a typed field so that LastQueryDataInfo can be reached after the call.
            _getItemEventsHandlerCountProperty = new GetItemEventsHandlerCountProperty(query, queryItem, externalItemFilter, _serverCoreObjects);
            return _getItemEventsHandlerCountProperty;
        }

        protected override Item GenerateQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
            var amlItem = base.GenerateQuery(queryItem, condition, fetchConfiguration);
            if (_parentIds != null)
            {
                // Ids are joined with commas, so ids a and b give "a,b". When parentIds is null,
                // the attribute is not added.
                amlItem.setAttribute("parent_ids_for_effectivity_service", string.Join(",", _parentIds));
            }

            return amlItem;
        }
    }

    /// <summary>
    /// Bundles the server services used by the handlers and CountProperty, so they travel as one
    /// constructor argument.
    /// </summary>
    internal class ServerCoreObjects
    {
        internal readonly IDatabase DbInnDatabase;
        internal readonly ICacheItemType CacheItemType;
        internal readonly ICacheProperties CacheProperties;
        internal readonly II18NHelper I18NHelper;
        internal readonly IPermissions Permissions;
        internal readonly IXProperties XProperties;

        internal ServerCoreObjects(IDatabase dbInnDatabase, ICacheItemType cacheItemType, ICacheProperties cacheProperties, II18NHelper i18NHelper, IPermissions permissions, IXProperties xProperties)
        {
            DbInnDatabase = dbInnDatabase;
            CacheItemType = cacheItemType;
            CacheProperties = cacheProperties;
            I18NHelper = i18NHelper;
            Permissions = permissions;
            XProperties = xProperties;
        }
    }

    /// <summary>
    /// Builds AML get queries from QueryItem models and runs them through the proxy. It returns
    /// either formatter output or join information collected by an events handler.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Do not refactor the class at final stage of SP14. TODO: refactor later.")]
    internal class GetItem : IGetItem
    {
        /// <summary>
        /// These two strings encode the always-present id filter and also the constant true and
        /// false expressions.
        /// </summary>
        private const string IdConditionNotNull = "is not null";
        private const string IsNullCondition = "is null";

        protected readonly ServerCoreObjects _serverCoreObjects;
        protected readonly Innovator _innovator;
        protected readonly GetItemInternal _getItemProxy;
        protected readonly BaseFormatter _formatter;
        protected readonly CacheProperties _cacheProperties;
        protected readonly ICallContextInternal _callContext;
        protected readonly VariableStorage _variableStorage;

        public GetItem(Innovator innovator, GetItemInternal getItemProxy, BaseFormatter formatter, CacheProperties cacheProperties, ServerCoreObjects serverCoreObjects, ICallContextInternal callContext, VariableStorage variableStorage)
        {
            _innovator = innovator;
            _getItemProxy = getItemProxy;
            _formatter = formatter;
            _serverCoreObjects = serverCoreObjects;
            _cacheProperties = cacheProperties;
            _callContext = callContext;
            _variableStorage = variableStorage;
        }

        /// <summary>
        /// Overridable factory, so that a subclass can supply a handler that does more at the
        /// query-built stage.
        /// </summary>
        protected virtual GetItemEventsHandler CreateEventsHandler(Item query, QueryItem queryItem, Item externalItemFilter)
        {
            return new GetItemEventsHandler(query, queryItem, externalItemFilter, _serverCoreObjects);
        }

        /// <summary>
        /// Runs the query only for its effect on the events handler. The external restriction
        /// becomes a separate AML item that must carry a typeId, and the partition name is attached
        /// to it. The handlers are subscribed around the proxy call and always removed afterwards.
        /// The JoinInfo they collected is returned, and the proxy's XML result is discarded.
        /// </summary>
        public JoinInfo ExecuteJoinQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration, Expression externalRestriction)
        {
            Item externalItemRestriction = null;
            if (externalRestriction != null)
            {
                externalItemRestriction = _innovator.newItem();
                // SetCondition sets typeId on this item, through AppendJoin, only when the
                // restriction uses properties of another query item. A restriction that uses none
                // leaves typeId empty and is rejected below.
                SetCondition(externalItemRestriction, externalRestriction, queryItem);
                if (string.IsNullOrEmpty(externalItemRestriction.getAttribute("typeId")))
                {
                    throw new ArgumentException("External reference doesn't contain additional item type");
                }
            }
            // A partition needs an external restriction, because the partition property is
            // qualified with the joined table's alias in HandleExternalItemFilter.
            if (fetchConfiguration?.Partition != null)
            {
                if (externalItemRestriction == null)
                {
                    throw new ArgumentException("Fetch/offset partition feature works only with external item filters");
                }
                externalItemRestriction.setAttribute("fetchPartition", fetchConfiguration.Partition.Name);
            }
            // The query is built before the handler because the handler stamps its GUID onto this
            // item.
            var item = GenerateQuery(queryItem, condition, fetchConfiguration);
            var queryBuiltHandler = CreateEventsHandler(item, queryItem, externalItemRestriction);
            try
            {
                _getItemProxy.QueryBuilt += queryBuiltHandler.ItemProxyOnQueryBuilt;
                _getItemProxy.QueryExecuted += queryBuiltHandler.ItemProxyOnQueryExecuted;
                _getItemProxy.GetItemWithPropertyConditions(item.dom);
            }
            catch (InnovatorServerException exception)
            {
                // The server exception is swallowed only when Soap.HasZeroFault reports the
                // converted fault document as a zero fault; any other fault is rethrown with its
                // original stack.
                var resultDocumet = BaseXml.CreateNewXMLDocument();
                exception.ToSoapFault(resultDocumet);
                if (!Soap.HasZeroFault(resultDocumet))
                {
                    throw;
                }
            }
            finally
            {
                // Removing the handlers in finally stops a finished query's handlers from staying
                // on the shared proxy, even when the call throws.
                _getItemProxy.QueryBuilt -= queryBuiltHandler.ItemProxyOnQueryBuilt;
                _getItemProxy.QueryExecuted -= queryBuiltHandler.ItemProxyOnQueryExecuted;
            }
            // If the executed handler never matched this query, the JoinInfo made in the handler's
            // constructor is returned untouched.
            return queryBuiltHandler.Result;
        }

        /// <summary>
        /// Builds the AML and runs it with no event handlers. The result goes to the formatter's
        /// Import; after a zero fault, the fault document itself is passed to Import.
        /// </summary>
        public List<XmlElement> Execute(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
            var item = GenerateQuery(queryItem, condition, fetchConfiguration);

            XmlDocument getItemResult = null;
            try
            {
                getItemResult = _getItemProxy.GetItemWithPropertyConditions(item.dom);
            }
            catch (InnovatorServerException exception)
            {
                getItemResult = BaseXml.CreateNewXMLDocument();
                exception.ToSoapFault(getItemResult);
                if (!Soap.HasZeroFault(getItemResult))
                {
                    throw;
                }
            }
            return _formatter.Import(getItemResult);
        }

        /// <summary>
        /// Builds a get action for the queried type that selects only properties owned by this
        /// query item and orders by its own sort entries. It then applies fetch and offset, always
        /// requires id not null, and finally adds the translated condition.
        /// </summary>
        protected virtual Item GenerateQuery(QueryItem queryItem, Expression condition, GetItemFetchConfiguration fetchConfiguration)
        {
            var sortOrder = queryItem.SortOrder;
            var item = _innovator.newItem();
            item.setAction("get");
            item.setAttribute("typeId", queryItem.ItemTypeId);
            // Properties owned by other query items are left out, and the HashSet drops repeated
            // names, so selected id, name, name give two entries.
            item.setAttribute("select", string.Join(",", new HashSet<string>(queryItem.SelectProperties.Where(p => p.QueryItem?.Equals(queryItem) ?? false).Select(i => i.Name))));
            item.setAttribute("related_expand", "0");

            if (sortOrder != null && sortOrder.Count > 0)
            {
                // Each entry becomes "name ASC" or "name DESC", so created_on descending then name
                // ascending give "created_on DESC,name ASC". Entries of other query items are
                // skipped, which can leave the attribute empty.
                item.setAttribute("order_by",
                    string.Join(",",
                        sortOrder
                            .Where(p => p.Property.QueryItem?.Equals(queryItem) ?? false)
                            .Select(sortInfo => sortInfo.Property.Name + (sortInfo.Desc ? " DESC" : " ASC"))));
            }

            if (fetchConfiguration != null)
            {
                if (fetchConfiguration.Fetch.HasValue)
                {
                    // Invariant culture keeps the number free of locale-specific formatting.
                    item.setAttribute("fetch", fetchConfiguration.Fetch.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            if (fetchConfiguration != null)
            {
                if (fetchConfiguration.Offset.HasValue)
                {
                    item.setAttribute("offset", fetchConfiguration.Offset.Value.ToString(CultureInfo.InvariantCulture));
                }
            }

            // Every query carries an id-not-null condition, so the item has at least one property
            // condition even when condition is null.
            AddAmlCondition(queryItem, item, new QueryItemProperty { Name = "id", QueryItem = queryItem }, IdConditionNotNull);
            SetCondition(item, condition, queryItem);

            return item;
        }

        /// <summary>
        /// Recursively turns an Expression tree into AML under query. And, Or and Not become nested
        /// logical elements, and comparisons become property elements with a condition attribute.
        /// Comparisons between two constants are evaluated here, In becomes an "in" list and Null
        /// becomes "is null". Dispatch is by the runtime type's simple name, so an unlisted
        /// expression type adds nothing.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "TODO: investigate and fix the SuppressMessage")]
        private void SetCondition(Item query, Expression condition, QueryItem queryItem)
        {
            if (condition == null)
            {
                return;
            }

            switch (condition.GetType().Name)
            {
                case nameof(AndExpression):
                    {
                        var and = query.newAND();
                        // Each child is added under the new AND element, so the nesting of the
                        // expression tree is kept in the AML.
                        foreach (Expression andCondition in (GroupExpression)(AndExpression)condition)
                        {
                            SetCondition(and, andCondition, queryItem);
                        }
                        break;
                    }
                case nameof(OrExpression):
                    {
                        var or = query.newOR();
                        foreach (Expression orCondition in (GroupExpression)(OrExpression)condition)
                        {
                            SetCondition(or, orCondition, queryItem);
                        }
                        break;
                    }
                case nameof(NotExpression):
                    {
                        var not = query.newNOT();
                        SetCondition(not, ((DerivativeExpression)(NotExpression)condition).Expression, queryItem);
                        break;
                    }
                case nameof(NullExpression):
                    {
                        // Only a property operand can be tested for null; any other operand
                        // throws.
                        var nullValue = ((NullExpression)condition).Value as Property;
                        if (nullValue == null)
                        {
                            throw new NotSupportedException();
                        }
                        var queryProperty = nullValue.QueryItemProperty;
                        AddAmlCondition(queryItem, query, queryProperty, IsNullCondition);
                        break;
                    }
                case nameof(EqualExpression):
                case nameof(NotEqualExpression):
                case nameof(GreaterExpression):
                case nameof(LessExpression):
                case nameof(GreaterOrEqualExpression):
                case nameof(LessOrEqualExpression):
                case nameof(LikeExpression):
                    {
                        var binaryExpression = (BinaryExpression)condition;
                        condition = null;
                        var isFirstOperandCountExpression = binaryExpression.FirstOperand is Count;
                        var isSecondOperandCountExpression = binaryExpression.SecondOperand is Count;
                        // A Count operand becomes a CountProperty registered in the property
                        // cache. The expression is then rebuilt with that property in place of the
                        // Count, so the checks below see an ordinary Property.
                        if (isFirstOperandCountExpression || isSecondOperandCountExpression)
                        {
                            CountProperty firstCountProperty = null;
                            CountProperty secondCountProperty = null;
                            if (isFirstOperandCountExpression)
                            {
                                // The new property's numeric suffix is the cache's count of count
                                // properties at the moment it is created.
                                firstCountProperty = new CountProperty((Count)binaryExpression.FirstOperand, queryItem, _cacheProperties.CountPropertiesCount.ToString(CultureInfo.InvariantCulture), _serverCoreObjects, _callContext, _innovator, _variableStorage);
                                _cacheProperties.Add(firstCountProperty);
                            }

                            if (isSecondOperandCountExpression)
                            {
                                secondCountProperty = new CountProperty((Count)binaryExpression.SecondOperand, queryItem, _cacheProperties.CountPropertiesCount.ToString(CultureInfo.InvariantCulture), _serverCoreObjects, _callContext, _innovator, _variableStorage);
                                _cacheProperties.Add(secondCountProperty);
                            }

                            binaryExpression = QueryExecutor.ReplaceExpressionArguments(binaryExpression, firstCountProperty?.Property ?? binaryExpression.FirstOperand, secondCountProperty?.Property ?? binaryExpression.SecondOperand);
                        }

                        // Property against property gives a propertyReference condition, while
                        // property against constant writes the constant as the element text.
                        if (binaryExpression.FirstOperand is Property firstProperty)
                        {
                            if (binaryExpression.SecondOperand is Property secondProperty)
                            {
                                AddAmlCondition(queryItem, query, firstProperty.QueryItemProperty, GetPropertyCondition(binaryExpression), secondProperty.QueryItemProperty);
                                break;
                            }
                            if (binaryExpression.SecondOperand is Constant secondConstant)
                            {
                                AddAmlCondition(queryItem, query, firstProperty.QueryItemProperty, GetPropertyCondition(binaryExpression), secondConstant.Value);
                                break;
                            }
                        }

                        // A constant on the left is handled by swapping the operands and mirroring
                        // the operator, so 5 < x becomes x > 5. Two constants are compared as
                        // strings, so "10" < "9" holds and becomes the true condition.
                        if (binaryExpression.FirstOperand is Constant firstConstant)
                        {
                            if (binaryExpression.SecondOperand is Property)
                            {
                                SetCondition(query, GetReversedCondition(binaryExpression), queryItem);
                                break;
                            }
                            else if (binaryExpression.SecondOperand is Constant secondConstant)
                            {
                                var evaluator = GetEvaluator<string>(binaryExpression);
                                var evaluationResult = evaluator(firstConstant.Value, secondConstant.Value);
                                SetCondition(query, evaluationResult ? (Expression)new TrueExpression() : new FalseExpression(), queryItem);
                                break;
                            }
                        }
                        // Any other mix of operands, such as a Like with a constant first operand,
                        // ends up as an unsupported expression.
                        throw new NotSupportedException();
                    }
                case nameof(InExpression):
                    {
                        var inExpression = (InExpression)condition;
                        var inProperty = ((UnaryExpression)inExpression).Value as Property;
                        if (inProperty == null)
                        {
                            throw new NotSupportedException();
                        }
                        var queryProperty = inProperty.QueryItemProperty;
                        var collection = inExpression.InCollection;
                        // An empty list can match nothing, so it becomes the false condition;
                        // otherwise values a and b are written as "a,b".
                        if (collection.Count > 0)
                        {
                            AddAmlCondition(queryItem, query, queryProperty, "in", string.Join(",", collection));
                        }
                        else
                        {
                            SetCondition(query, new FalseExpression(), queryItem); break;
                        }

                        break;
                    }
                case nameof(TrueExpression):
                    {
                        // True is written as "id is not null" and false as "id is null", both on
                        // this query item.
                        AddAmlCondition(queryItem, query, new QueryItemProperty { Name = "id", QueryItem = queryItem }, IdConditionNotNull);
                        break;
                    }
                case nameof(FalseExpression):
                    {
                        AddAmlCondition(queryItem, query, new QueryItemProperty { Name = "id", QueryItem = queryItem }, IsNullCondition);
                        break;
                    }
            }
        }

        /// <summary>
        /// Swaps the operands and mirrors the operator, so Greater(5, x) becomes Less(x, 5). Like
        /// has no mirror and throws.
        /// </summary>
        private static BinaryExpression GetReversedCondition(BinaryExpression condition)
        {
            var name = condition.GetType().Name;

            switch (name)
            {
                case nameof(EqualExpression): return new EqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(NotEqualExpression): return new NotEqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(GreaterExpression): return new LessExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(LessExpression): return new GreaterExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(GreaterOrEqualExpression): return new LessOrEqualExpression(condition.SecondOperand, condition.FirstOperand);
                case nameof(LessOrEqualExpression): return new GreaterOrEqualExpression(condition.SecondOperand, condition.FirstOperand);

                default: throw new NotSupportedException("Cant invert expression of type: " + name);
            }
        }

        /// <summary>
        /// Uses Comparer&lt;T&gt;.Default, which for strings compares culture-sensitively as text
        /// rather than numerically. Like has no evaluator and throws.
        /// </summary>
        private static Func<T, T, bool> GetEvaluator<T>(BinaryExpression expression)
        {
            Comparer<T> comparer = Comparer<T>.Default;

            switch (expression.GetType().Name)
            {
                case nameof(EqualExpression): return (first, second) => comparer.Compare(first, second) == 0;
                case nameof(NotEqualExpression): return (first, second) => comparer.Compare(first, second) != 0;
                case nameof(GreaterExpression): return (first, second) => comparer.Compare(first, second) > 0;
                case nameof(LessExpression): return (first, second) => comparer.Compare(first, second) < 0;
                case nameof(GreaterOrEqualExpression): return (first, second) => comparer.Compare(first, second) >= 0;
                case nameof(LessOrEqualExpression): return (first, second) => comparer.Compare(first, second) <= 0;

                default: throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Maps comparison types to AML condition names; any other type throws with the type name
        /// as its message.
        /// </summary>
        private static string GetPropertyCondition(Expression condition)
        {
            var conditionString = condition.GetType().Name;
            switch (conditionString)
            {
                case nameof(EqualExpression): return "eq";
                case nameof(NotEqualExpression): return "ne";
                case nameof(GreaterExpression): return "gt";
                case nameof(LessExpression): return "lt";
                case nameof(GreaterOrEqualExpression): return "ge";
                case nameof(LessOrEqualExpression): return "le";
                case nameof(LikeExpression): return "like";

                default: throw new NotSupportedException(conditionString);
            }
        }

        /// <summary>
        /// When property belongs to a query item other than the root, writes that item's type id as
        /// typeId on the top-level Item. The absolute "/Item" path finds that Item even when query
        /// is a nested and/or/not element. A second, different type id is rejected, since only one
        /// joined type is allowed.
        /// </summary>
        private static void AppendJoin(Item query, QueryItemProperty property, QueryItem rootQueryItem)
        {
            if (rootQueryItem.Equals(property.QueryItem))
            {
                return;
            }
            var itemTypeId = property.QueryItem.ItemTypeId;
            var item = query.getItemsByXPath("/Item");

            // External references may specify more explicit item type id
            var itemTypeIdFromQuery = item.getAttribute("typeId");
            if (!string.IsNullOrEmpty(itemTypeIdFromQuery) && !string.Equals(itemTypeIdFromQuery, itemTypeId, StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Join for multiple tables not supported.");
            }
            item.setAttribute("typeId", itemTypeId);
        }

        /// <summary>
        /// Adds a property element with a condition attribute. A non-empty value becomes its text,
        /// and a null or empty value leaves the element empty.
        /// </summary>
        private static XmlElement AddAmlCondition(QueryItem queryItem, Item item, QueryItemProperty property, string condition, string propertyValue = null)
        {
            var element = GetPropertyNode(queryItem, item, property, "condition", condition);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                element.InnerText = propertyValue;
            }
            return element;
        }

        /// <summary>
        /// Compares against another property: its name goes into propertyReference, and AppendJoin
        /// records its type when it belongs to another query item, which is then also flagged as
        /// external.
        /// </summary>
        private static XmlElement AddAmlCondition(QueryItem queryItem, Item item, QueryItemProperty property, string condition, QueryItemProperty valueAsProperty)
        {
            var element = GetPropertyNode(queryItem, item, property, "condition", condition);

            AppendJoin(item, valueAsProperty, queryItem);
            element.SetAttribute("propertyReference", valueAsProperty.Name);
            if (!queryItem.Equals(valueAsProperty.QueryItem))
            {
                element.SetAttribute("IsPropertyReferenceOwnedByExternal", "1");
            }
            return element;
        }

        /// <summary>
        /// Appends a child element named after the property to item's node and sets the attribute
        /// only when both its name and value are non-empty. It then records any join and flags
        /// properties of other query items as external.
        /// </summary>
        private static XmlElement GetPropertyNode(QueryItem queryItem, Item item, QueryItemProperty property, string attributeName, string attributeValue)
        {
            var propertyName = property.Name;
            var propertyNode = BaseXml.AppendNewNode(item.node, propertyName);
            if (!string.IsNullOrEmpty(attributeName) && !string.IsNullOrEmpty(attributeValue))
            {
                propertyNode.SetAttribute(attributeName, attributeValue);
            }
            AppendJoin(item, property, queryItem);
            
            if (!queryItem.Equals(property.QueryItem))
            {
                propertyNode.SetAttribute("IsPropertyOwnedByExternal", "1");
            }

            return propertyNode;
        }
    }
}
