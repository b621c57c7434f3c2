/*
 * Turns a count column into a correlated SQL subquery. The SQL builder for CountProperty calls
 * GetPropertyName, which follows the first reference of the count's path. It then runs
 * QueryExecutor's join machinery through a GetItemCountProperty proxy and relies on that run
 * throwing CountPropertyException, after which it takes the QueryDataInfo gathered so far. GetSql
 * renders that data as SELECT COUNT(*) tied to the outer row by id, renaming each collected
 * parameter so it can join the outer command. The shared VariableStorage carries the execution
 * path, swapped for the nested run and restored afterwards, and the ParentKeysProvider used for
 * effectivity-expression children.
 */
namespace Aras.QueryBuilder.GetItemProxy
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;

    using Server.Core;
    using Server.Security;

    internal class CountProperty : IntegerPropertyInfo
    {
        private readonly Count _originalCount;
        private readonly ServerCoreObjects _serverCoreObjects;
        private readonly ICallContextInternal _callContext;
        private readonly IOM.Innovator _innovator;
        private readonly VariableStorage _variableStorage;

        internal Property Property { get; }

        /// <summary>
        /// Only the name argument '_QB_count_' + uniqueSuffix carries data into the base; every
        /// other argument is null, false or default. CacheProperties matches count properties by
        /// name and returns the first match, so two counts with the same suffix would shadow each
        /// other.
        /// </summary>
        internal CountProperty(
            Count originalCount,
            QueryItem queryItem, 
            string uniqueSuffix, 
            ServerCoreObjects serverCoreObjects,
            ICallContextInternal callContext,
            IOM.Innovator innovator,
            VariableStorage variableStorage)
            : base(
                null, null, null, null, null, null, null, null, null, null,
                default(InnovatorDataType),
                null, null, null, null, null, null, null,
                false, false, false, false, false, false, false, false, false,
                null, null, null, null, null, null, null, null, null, null, null,
                "_QB_count_" + uniqueSuffix,
                false,
                null, null, null, null, null, null,
                false, false,
                null, null, null, null, null, null, null, null,
                false,
                null)
        {
            this._originalCount = originalCount;
            // The wrapped query property links this count to its owning query item, which
            // GetPropertyName reads back.
            this.Property = new Property(new QueryItemProperty
            {
                Name = this._name,
                QueryItem = queryItem
            });

            this._serverCoreObjects = serverCoreObjects;
            this._callContext = callContext;
            this._innovator = innovator;
            this._variableStorage = variableStorage;
        }

        internal override PropertyInfoSqlQueryBuilder GetSqlQueryBuilderInstance()
        {
            return new CountPropertyInfoSqlQueryBuilder(this);
        }

        /// <summary>
        /// tableName, condition and languageCode are not used. dbCmdParams must not be null,
        /// because the subquery's renamed parameters are added to it.
        /// </summary>
        internal string GetPropertyName(
            IInnovatorDatabase innovatorDatabase, 
            string tableName, 
            string condition, 
            string languageCode,
            InnovatorDBCommandParameterCollection dbCmdParams)
        {
            if (dbCmdParams == null)
            {
                throw new ArgumentNullException("dbCmdParams");
            }

            var queryItem = this.Property.QueryItemProperty.QueryItem;
            if (queryItem.RefId != this.Property.QueryItemProperty.QueryItem.RefId)
            {
                return null;
            }

            // The reference to follow is the outgoing one whose RefId equals RefIdPath[0]; without
            // it the count cannot be built.
            var reference = queryItem
                .OutgoingReferences.FirstOrDefault(r => r.RefId == this._originalCount.RefIdPath[0]);

            if (reference == null)
            {
                throw new InvalidOperationException();
            }

            // Keeps the current path object so the finally block can put it back after the nested
            // run has used the path returned by AddPathSegment.
            var variableStorage = this._variableStorage.GetVariable<ExecutionPathVariable>(VariableStorage.ExecutionPath);
            var executionPath = variableStorage.AddPathSegment(reference.RefId);

            var childQueryItem = reference.ChildQueryItem;
            // Null unless the child's item type is listed in MorphaeRelatedIds of effs_expression;
            // in that case it holds parent ids for GetItemCountProperty.
            var parentKeys = this.GetParentsIdsForEffectivityServiceQueryItemHack(childQueryItem);

            // A new wrapper cache and a GetItem copy bound to it give the nested run its own list
            // of count properties.
            var currentCacheProperties = new CacheProperties(this._callContext.CacheProperties);
            var currentGetItem = ((GetItemInternal)this._callContext.GetItem).ShallowCopy(currentCacheProperties);

            var getItemImpl = new GetItemCountProperty(
                this._innovator,
                currentGetItem,
                null,
                currentCacheProperties,
                this._serverCoreObjects,
                this._callContext,
                this._variableStorage,
                parentKeys);

            var queryExecutor = new QueryExecutor(
                getItemImpl,
                this._serverCoreObjects.CacheItemType,
                null,
                this._variableStorage,
                this._callContext.Logger);

            // Set only in the catch block; it stays null if the join run returns without throwing
            // CountPropertyException.
            QueryDataInfo lastQueryDataInfo = null;

            try
            {
                this._variableStorage.SetVariable(VariableStorage.ExecutionPath, executionPath);

                // Joins the parent query item to the child through the chosen reference and its
                // condition, with no parent restriction. The run is expected to stop by throwing
                // CountPropertyException once the child's query data is collected.
                queryExecutor.GetNonfederatedJoinIndex(
                    childQueryItem, 
                    joinPredicate: new JoinPredicate
                    {
                        ParentQuery = queryItem,
                        ReferenceName = reference.RefId,
                        ChildQuery = childQueryItem,
                        Condition = reference.Condition
                    }, 
                    parentRestriction: null);
            }
            catch (CountPropertyException)
            {
                // LastQueryDataInfo holds the WHERE conditions, join statements, FK aliases and
                // parameters collected before the throw.
                lastQueryDataInfo = getItemImpl.LastQueryDataInfo;
            }
            finally
            {
                // Restores the caller's path whether or not the run threw.
                this._variableStorage.SetVariable(VariableStorage.ExecutionPath, variableStorage);
            }

            if (lastQueryDataInfo == null)
            {
                throw new InvalidOperationException(
                    "The variable must not be null at this point because we rely on 'catch' block in the algorithm");
            }

            return this.GetSql(queryItem, childQueryItem, lastQueryDataInfo, dbCmdParams);
        }

        /// <summary>
        /// Builds '(SELECT COUNT(*) FROM ... WHERE ...)', in which child rows count only when the
        /// FK alias id equals the outer table's id.
        /// </summary>
        private string GetSql(QueryItem queryItem, QueryItem childQueryItem, QueryDataInfo lastQueryDataInfo, 
            InnovatorDBCommandParameterCollection dbCmdParams)
        {
            var innDatabase = this._serverCoreObjects.DbInnDatabase.InnDatabase;

            var currentItemType = this._serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeId, queryItem.ItemTypeId);
            var curentItemTableName = innDatabase.GetTableName(currentItemType.InstanceData);

            var childItemType = this._serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeId, childQueryItem.ItemTypeId);
            var childItemTableName = innDatabase.GetTableName(childItemType.InstanceData);

            // When parent and child share one item type, the child table is aliased InstanceData +
            // '$qb' in both FROM and WHERE, so the outer table name in the correlation stays
            // unambiguous.
            var isIntraETQuery = string.Equals(currentItemType.Id, childItemType.Id, StringComparison.OrdinalIgnoreCase);

            string whereCondition = string.Empty;
            string fromClause = null;

            // WHERE clause suffix
            if (lastQueryDataInfo.WhereConditions.Count < 1)
            {
                throw new InvalidOperationException(
                    "We must have at least one Where Condition created by the algorithm due to Join Predicate usage.");
            }

            var fkKey = GetFkKey(lastQueryDataInfo, currentItemType);
            whereCondition = string.Join(" AND ", lastQueryDataInfo.WhereConditions);

            if (isIntraETQuery)
            {
                whereCondition = Regex.Replace(
                    whereCondition,
                    Regex.Escape(childItemTableName),
                    childItemType.InstanceData + "$qb",
                    RegexOptions.IgnoreCase);
            }

            // For fkKey 'qb$join$fk1', outer table T and conditions c1, c2, this gives
            // 'qb$join$fk1.id = T.id AND (c1 AND c2)'.
            whereCondition = fkKey + ".id = " + curentItemTableName + ".id AND (" + whereCondition + ")";

            // FROM and JOIN clauses
            fromClause = this._serverCoreObjects.Permissions.GetSecuredFunctionClauseForItemType(
                "can_discover",
                lastQueryDataInfo.ItemType,
                lastQueryDataInfo) +
                (isIntraETQuery ? " as " + childItemType.InstanceData + "$qb" : string.Empty) +
                "\n" +
                string.Join(string.Empty, lastQueryDataInfo.JoinStatements);

            // Parameter names postfix to avoid conflict with existing potentially identically named parameters
            var nextParamIndex = 0;
            string currentParamSuffix;
            string currentParamName;

            // nextParamIndex is shared by all parameters, so suffixes keep rising. With nothing
            // taken, @a becomes @a$qb0 and @b becomes @b$qb1. If @a$qb0 already exists, @a gets
            // $qb1 and @b starts at $qb2.
            for (var i = 0; i < lastQueryDataInfo.DbCommandParameters.Count; i++)
            {
                var param = lastQueryDataInfo.DbCommandParameters[i];
                currentParamName = param.Name;
                // Runs at least once, so every parameter gets a suffix that is absent from the
                // outer collection.
                do
                {
                    currentParamSuffix = "$qb" + nextParamIndex.ToString(CultureInfo.InvariantCulture);
                    currentParamName = param.Name + currentParamSuffix;
                    nextParamIndex++;
                } while (dbCmdParams[currentParamName] != null);

                // Both clauses are rewritten because the secured-function clause and joins may use
                // the name as well as WHERE.
                whereCondition = AppendParameterNameSuffix(whereCondition, param.Name, currentParamSuffix);
                fromClause = AppendParameterNameSuffix(fromClause, param.Name, currentParamSuffix);

                // The collected parameter object itself is renamed and then added to the outer
                // command.
                param.Name = currentParamName;
                dbCmdParams.Add(param);
            }

            // result
            var sql = @"
				(/*QueryBuilder Count Subquery*/
					SELECT COUNT(*) 
					FROM {0}
					WHERE {1}
				)";

            sql = string.Format(CultureInfo.InvariantCulture, sql, fromClause, whereCondition);

            return sql;
        }

        internal static string AppendParameterNameSuffix(string input, string parameterName, string suffix)
        {
            var resultBuilder = new StringBuilder();
            var findPosition = 0;

            while (true)
            {
                var foundPosition = input.IndexOf(parameterName, findPosition, StringComparison.OrdinalIgnoreCase);
                if (foundPosition < 0)
                {
                    resultBuilder.Append(input.Substring(findPosition));
                    break;
                }

                resultBuilder.Append(input.Substring(findPosition, foundPosition - findPosition + parameterName.Length));
                var nextSymbolPosition = foundPosition + parameterName.Length;

                if (nextSymbolPosition >= input.Length)
                {
                    resultBuilder.Append(suffix);
                    break;
                }

                var nextSymbol = input.Substring(nextSymbolPosition, 1);
                if (!sqlIdentifierSymbolRegex.IsMatch(nextSymbol))
                {
                    resultBuilder.Append(suffix);
                }

                // Scanning resumes after the match in input, so an appended suffix is never
                // searched again.
                findPosition = nextSymbolPosition;
            }

            return resultBuilder.ToString();
        }

        /// <summary>
        /// Takes the last alias starting with 'qb$join$fk' whose value is the same ItemTypeInfo
        /// object as the current type (reference comparison). No match throws.
        /// </summary>
        private static string GetFkKey(QueryDataInfo queryDataInfo, ItemTypeInfo currentItemType)
        {
            // FK table is the last one connected to the current ET
            var fkDbKey = queryDataInfo.ItemTypeByFkTableAlias.LastOrDefault(kv =>
                (object)kv.Value == (object)currentItemType &&
                kv.Key.StartsWith("qb$join$fk", StringComparison.OrdinalIgnoreCase)).Key;

            if (string.IsNullOrEmpty(fkDbKey))
            {
                throw new InvalidOperationException("Cannot find appropriate foreign key table");
            }

            return fkDbKey;
        }
        
        /// <summary>
        /// One letter, digit, '@', '$', '#' or '_', the characters that continue an identifier
        /// here.
        /// </summary>
        private static Regex sqlIdentifierSymbolRegex = new Regex(
            @"^[\p{L}\p{N}@\$\#_]$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>
        /// Returns null unless the child's item type id is in MorphaeRelatedIds of effs_expression.
        /// Otherwise it runs the ParentKeysProvider's query in a separate executor with its own
        /// VariableStorage and a StructuredXml formatter writing into '&lt;Result/&gt;'. It then
        /// returns the distinct id values found in that result.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Aras.Rules", 
            "ArasRule9:DoNotUseLoadXml",
            Justification = "a. We use hardcoded xml (no external references); b. We don't have access to INTERNAL Aras.Net.XmlHelper. " +
                            "c. We try to avoid InternalsVisibleTo to fix #b within oritinal commit (hot fix).")]
        private IEnumerable<string> GetParentsIdsForEffectivityServiceQueryItemHack(QueryItem effectivityServiceQueryItemCandidate)
        {
            var effectivityServiceDetected = false;

            var effsExpressionItemType = this._serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeName, "effs_expression");
            var childItemType = this._serverCoreObjects.CacheItemType.GetItemTypeFromCache(CriteriaType.ItemTypeId, effectivityServiceQueryItemCandidate.ItemTypeId);
            
            if (childItemType != null && effsExpressionItemType.MorphaeRelatedIds.Contains(childItemType.Id))
            {
                effectivityServiceDetected = true;
            }

            if (!effectivityServiceDetected)
            {
                return null;
            }

            // The provider must already be stored in the shared VariableStorage; its absence is
            // treated as an error.
            var providerStorage = this._variableStorage.GetVariable<ParentKeysProvider>(VariableStorage.ParentKeysProvider);
            if (providerStorage == null)
            {
                throw new InvalidOperationException("Unexpected call of special logic.");
            }

            var innerXmlDoc = this._innovator.newXMLDocument();
            innerXmlDoc.LoadXml("<Result/>");
            var innerResultFormatter = new QueryBuilder.Formatters.StructuredXml(innerXmlDoc.DocumentElement);
            var innerVariableStorage = new VariableStorage();

            var innerCacheProperties = new CacheProperties(this._callContext.CacheProperties);
            var innerGetItem = ((GetItemInternal)this._callContext.GetItem).ShallowCopy(innerCacheProperties);
        
            var innerGetItemImpl = new GetItem(
                this._innovator,
                innerGetItem,
                innerResultFormatter,
                innerCacheProperties,
                this._serverCoreObjects,
                this._callContext,
                innerVariableStorage);

            var innerQueryExecutor = new QueryExecutor(
                innerGetItemImpl, 
                this._serverCoreObjects.CacheItemType, 
                innerResultFormatter, 
                innerVariableStorage,
                this._callContext.Logger);

            var innerQueryDefinition = providerStorage.GetParentKeysQueryDefinition();
            innerQueryExecutor.Execute(innerQueryDefinition);

            // With outgoing references on the provider's query item, ids come from related items
            // under Item/Relationships; otherwise they come from top-level Item elements.
            var itemSelectXPath = innerQueryDefinition.QueryItem.OutgoingReferences.Any() ? "Item/Relationships/Item" : "Item";
            var result = new HashSet<string>();
            foreach (XmlElement xmlItem in innerXmlDoc.DocumentElement.SelectNodes(itemSelectXPath))
            {
                var id = xmlItem.SelectSingleNode("id").InnerText;
                if (!result.Contains(id))
                {
                    result.Add(id);
                }
            }

            return result.AsEnumerable();
        }
    }
}
