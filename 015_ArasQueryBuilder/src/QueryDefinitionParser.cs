/*
 * Turns a query definition item and its relationships into a QueryDefinition graph made of query
 * items, the QueryReference links between them and a checked execution path. Parse first asks the
 * properties provider for each query item's properties. It then builds every QueryItem with its
 * select, sort, offset/fetch and filter settings, and after that wires the references, treating
 * the one with no parent as the start pointer. Condition and offset/fetch XML are validated
 * against XSDs embedded in the assembly before they are read. GetExpression walks condition trees
 * into Expression objects, and GetValueExpression turns their operands into property, constant or
 * count values. Constants go through a ParameterResolver built from the definition's
 * qry_QueryParameter rows.
 */
#region using

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Aras.IOM;
using Aras.QueryBuilder.DataModel;

#endregion using

#region CodeAnalysis

using System.Diagnostics.CodeAnalysis;

#endregion

namespace Aras.QueryBuilder
{
	/// <summary>
	/// Holds only the properties provider and one flag; every Parse call builds fresh maps, so no
	/// parsing state is kept between calls.
	/// </summary>
	internal class QueryDefinitionParser
	{
		private readonly IPropertiesProvider _propertiesProvider;
		/// <summary>
		/// Manifest resource names of the XSDs that ValidateXml loads: the first checks condition
		/// XML, the second checks offset/fetch XML.
		/// </summary>
		private const string FilterXmlSchema = "Aras.QueryBuilder.DataModel.QueryBuilderConditionFormat.xsd";
		private const string OffsetFetchXmlSchema = "Aras.QueryBuilder.DataModel.QueryBuilderOffsetFetchFormat.xsd";

		/// <summary>
		/// When true, an operand in a query item condition that carries
		/// query_items_xpath="child::Item" is resolved against a fixed query item's properties;
		/// when false that attribute is ignored for item conditions. Reference conditions read the
		/// attribute whatever this flag is.
		/// </summary>
		public bool EnableQueryItemsXPathOnQueryItemProcessing { get; set; }

		public QueryDefinitionParser(IPropertiesProvider propertiesProvider)
		{
			_propertiesProvider = propertiesProvider;
		}

		#region public methods

		#region [CodeAnalysis]

		/// <summary>
		/// Items are built before references because each reference looks up its parent and child
		/// in queryItemMap. A repeated ref id in qry_QueryItem, or a repeated name in
		/// qry_QueryParameter, makes ToDictionary throw. The result's QueryItem stays null when no
		/// reference lacks a parent_ref_id.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]

		#endregion
		public QueryDefinition Parse(Item itemDefinition)
		{
			var allProps = GetAvailableProperties(itemDefinition);
			// Parameter names map to raw values; the resolver made from them is applied to
			// condition constants and to offset/fetch values.
			var availableParameters = itemDefinition.getRelationships("qry_QueryParameter").Enumerate()
			.ToDictionary(i => i.getProperty("name"), i => i.getProperty("value"));
			var paramResolver = new ParameterResolver(availableParameters);
			var queryItemMap = itemDefinition.getRelationships("qry_QueryItem").Enumerate()
				.ToDictionary(item => item.getProperty("ref_id"), item =>
				{
					string itemRefId = item.getProperty("ref_id");
					Dictionary<string, QueryItemProperty> availableProperties = GetValue(allProps, itemRefId);
					// The provider's map is keyed by property ref id and is regrouped here by
					// Name, so two properties with the same name make ToDictionary throw.
					Dictionary<string, QueryItemProperty> propertiesGroupByName = availableProperties.Values
						.ToDictionary(i => i.Name);
					var queryItem = new QueryItem()
					{
						RefId = itemRefId,
						ItemTypeId = item.getProperty("item_type"),
						Alias = item.getProperty("alias"),
						AvailableProperties = propertiesGroupByName,
						FetchOffsetConfiguration = GetFetchOffsetConfiguration(item.getProperty("offset_fetch_xml"), paramResolver, propertiesGroupByName),
						SelectProperties = new HashSet<QueryItemProperty>(item.getRelationships("qry_QueryItemSelectProperty").Enumerate().Select(
							property => GetValue(propertiesGroupByName, property.getProperty("property_name"), "Property"))),
						SortOrder = item.getRelationships("qry_QueryItemSortProperty").Enumerate().Select(property => new SortPropety()
						{
							Property = GetValue(propertiesGroupByName, property.getProperty("property_name"), "Property"),
							Desc = string.CompareOrdinal(property.getProperty("sort_order_direction"), "desc") == 0
						}).ToList(),
						Condition = ParseConditionXml(item.getProperty("filter_xml"), paramResolver, propertiesGroupByName, allProps)
					};

					// From here on, each property's equality and hash code include the owning
					// item's RefId, because QueryItemProperty compares its owner too.
					foreach (QueryItemProperty queryItemProperty in queryItem.AvailableProperties.Values)
					{
						queryItemProperty.QueryItem = queryItem;
					}

					// The select set is built again, from a list: a set copied from a set keeps the hash codes
					// taken before the back-links were set.
					queryItem.SelectProperties = new HashSet<QueryItemProperty>(queryItem.SelectProperties.ToList());

					return queryItem;
				});

			// State for the single start pointer; the root is a copy of the start item, and
			// rootQueryItemId lets later references from that item reach the copy as well.
			QueryItem rootQueryItem = null;
			string rootQueryItemId = null;
			string rootReferencePath = null;
			var queryReferenceMap = new Dictionary<string, QueryReference>();

			foreach (Item item in itemDefinition.getRelationships("qry_QueryReference").Enumerate())
			{
				string refId = item.getProperty("ref_id");
				string parentRefId = item.getProperty("parent_ref_id");
				string childRefId = item.getProperty("child_ref_id");
				string startQueryReferencePath = item.getProperty("start_query_reference_path");
				string conditionXml = item.getProperty("filter_xml");

				// A reference with no parent is the start pointer, and a second one throws.
				if (string.IsNullOrEmpty(parentRefId))
				{
					if (rootQueryItem != null)
					{
						throw new ArgumentException("@start pointer already exists");
					}

					rootReferencePath = startQueryReferencePath;

					QueryItem childQueryItem = GetValue(queryItemMap, childRefId);
					rootQueryItemId = childQueryItem.RefId;
					// This filter belongs to the start reference, parsed against the start item's
					// properties; the root copy keeps the item's own Condition separately.
					Expression queryItemCondition = ParseConditionXml(conditionXml, paramResolver, childQueryItem.AvailableProperties, allProps);

					// The root is a new object, not the map entry: it shares AvailableProperties,
					// SortOrder and FetchOffsetConfiguration with the original but gets its own
					// select set and reference lists.
					rootQueryItem = new QueryItem()
					{
						Alias = childQueryItem.Alias,
						AvailableProperties = childQueryItem.AvailableProperties,
						FetchOffsetConfiguration = childQueryItem.FetchOffsetConfiguration,
						ItemTypeId = childQueryItem.ItemTypeId,
						RefId = childQueryItem.RefId,
						SelectProperties = new HashSet<QueryItemProperty>(childQueryItem.SelectProperties ?? new HashSet<QueryItemProperty>()),
						SortOrder = childQueryItem.SortOrder,
						Condition = childQueryItem.Condition
					};

					// Picks up outgoing references read before the start pointer; ones read after
					// it are added to both objects by the branch below.
					foreach (var reference in childQueryItem.OutgoingReferences)
					{
						rootQueryItem.OutgoingReferences.Add(reference);
					}

					// ParentQueryItem is null to mark the start pointer, and this reference is not
					// added to queryReferenceMap, so no execution path segment can name it.
					var startReference = new QueryReference()
					{
						RefId = refId,
						ChildQueryItem = rootQueryItem,
						Condition = queryItemCondition,
						ParentQueryItem = null
					};

					rootQueryItem.IncomingReferences.Add(startReference);
				}
				else
				{
					if (!string.IsNullOrEmpty(startQueryReferencePath))
					{
						throw new ArgumentException("start_query_reference_path property can be placed only at @start reference");
					}

					var queryReference = new QueryReference()
					{
						RefId = refId,
					};
					// The parent is the map entry, and when it is the start item the root copy
					// gets the same reference too. Incoming references go only to the map entry of
					// the child.
					QueryItem parentQueryItem = GetValue(queryItemMap, parentRefId);
					parentQueryItem.OutgoingReferences.Add(queryReference);
					if (rootQueryItem != null && string.Equals(rootQueryItemId, parentRefId, StringComparison.Ordinal))
					{
						rootQueryItem.OutgoingReferences.Add(queryReference);
					}

					QueryItem childQueryItem = GetValue(queryItemMap, childRefId);
					childQueryItem.IncomingReferences.Add(queryReference);

					queryReference.ParentQueryItem = parentQueryItem;
					queryReference.ChildQueryItem = childQueryItem;
					// The condition is parsed only after both ends are set, because its operands
					// resolve against ChildQueryItem or ParentQueryItem while the tree is built.
					queryReference.Condition = ParseConditionXml(conditionXml, paramResolver, queryReference);
					queryReferenceMap.Add(refId, queryReference);
				}
			}
			var executionPath = ParseReferencePath(rootReferencePath, queryReferenceMap, rootQueryItem);

			return new QueryDefinition
			{
				QueryItem = rootQueryItem,
				ExecutionPath = executionPath
			};
		}


		/// <summary>
		/// Splits the path on "/" dropping empty segments, so a null or empty path returns an empty
		/// array. Each reference's parent must equal the previous reference's child, and the last
		/// child must equal the start item. Example: "r1/r2" passes when r1 links A to B and r2
		/// links B to the start item, but throws if r2 starts at C. Equality is by RefId, so the
		/// root copy matches its map original.
		/// </summary>
		private static IEnumerable<string> ParseReferencePath(string rootReferencePath, Dictionary<string, QueryReference> referenceMap, QueryItem rootItem)
		{
			string[] referencePath = (rootReferencePath ?? string.Empty).Split(new[] { "/" },
				StringSplitOptions.RemoveEmptyEntries);
			QueryItem previousQueryItem = null;

			foreach (string referenceId in referencePath)
			{
				if (!referenceMap.ContainsKey(referenceId))
				{
					throw new ArgumentException("Path segment not found: " + referenceId);
				}

				QueryReference queryReference = referenceMap[referenceId];

				// The first segment's parent is not checked, since there is no previous item yet.
				if (previousQueryItem != null && !queryReference.ParentQueryItem.Equals(previousQueryItem))
				{
					throw new ArgumentException("Path should be continious");
				}

				previousQueryItem = queryReference.ChildQueryItem;
			}

			if (previousQueryItem != null && !previousQueryItem.Equals(rootItem))
			{
				throw new ArgumentException("Start query reference path should lead to start query item");
			}

			return referencePath;
		}

		#endregion public methods

		#region private methods
		/// <summary>
		/// Keyed by query item ref id, then by property ref id. Every item gets new
		/// QueryItemProperty objects with only Name set, so two items of the same type never share
		/// instances.
		/// </summary>
		private Dictionary<string, Dictionary<string, QueryItemProperty>> GetAvailableProperties(Item itemDefinition)
		{
			return itemDefinition.getRelationships("qry_QueryItem").Enumerate()
				.Select(item => new QueryItemModel(item.getProperty("item_type"), item.getProperty("ref_id")))
				.ToDictionary(m => m.RefId, m =>
				{
					var props = _propertiesProvider.GetAvailableProperties(m)
						.ToDictionary(p => p.RefId, p => new QueryItemProperty()
						{
							Name = p.Name
						});
					return props;
				});
		}

		/// <summary>
		/// Returns an empty list for null or empty XML. Otherwise it validates the XML and makes
		/// one FetchOffsetConfiguration per option element. An eq on the system reference-path
		/// property sets ExecutionPath, one on the parent-reference-id property sets RefId, and any
		/// other known property is ignored. A missing or non-integer fetch or offset is left at its
		/// default.
		/// </summary>
		private static List<FetchOffsetConfiguration> GetFetchOffsetConfiguration(string configurationXml, ParameterResolver resolver, Dictionary<string, QueryItemProperty> availableProperties)
		{
			var fetchOffsetConfigurations = new List<FetchOffsetConfiguration>();

			if (string.IsNullOrEmpty(configurationXml))
			{
				return fetchOffsetConfigurations;
			}
			XDocument xmlDoc = XDocument.Parse(configurationXml);
			ValidateXml(xmlDoc, OffsetFetchXmlSchema);

			foreach (XElement option in xmlDoc.Element("configuration")?.Elements("option"))
			{
				var item = new FetchOffsetConfiguration();

				XElement condition = option.Element("fetchCondition")?.Element("eq");
				if (condition != null)
				{
					string propName = condition.Element("property")?.Attribute("name")?.Value;
					QueryItemProperty property = GetValue(availableProperties, propName, "Property");
					if (string.Equals(property.Name, SystemQueryBuilderProperties.ReferencePath, StringComparison.Ordinal))
					{
						item.ExecutionPath = resolver.Resolve(condition.Element("constant")?.Value);
					}
					else if (string.Equals(property.Name, SystemQueryBuilderProperties.ParentReferenceId, StringComparison.Ordinal))
					{
						item.RefId = resolver.Resolve(condition.Element("constant")?.Value);
					}
				}

				if (int.TryParse(option.Element("fetch")?.Value, out int fetch))
				{
					item.Fetch = fetch;
				}

				if (int.TryParse(option.Element("offset")?.Value, out int offset))
				{
					item.Offset = offset;
				}
				fetchOffsetConfigurations.Add(item);
			}

			return fetchOffsetConfigurations;
		}

		#region [CodeAnalysis]

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]

		#endregion
		private static Expression GetExpression(XElement conditionNode, Func<XElement, Value> getValueExpression)
		{
			// Only the first two child elements act as operands for the unary and binary tags;
			// further children are ignored there.
			string conditionTag = conditionNode.Name.LocalName;
			XElement operand1 = conditionNode.Elements().FirstOrDefault();
			XElement operand2 = conditionNode.Elements().Skip(1).FirstOrDefault();

			// Tags are matched case-insensitively, so "and" and "AND" build the same node.
			switch (conditionTag.ToUpperInvariant())
			{
				// AND and OR recurse into every child, so they take any number of operands; with
				// none, nothing is added.
				case "AND":
					var and = new AndExpression();
					foreach (XElement node in conditionNode.Elements())
					{
						and.Add(GetExpression(node, getValueExpression));
					}

					return and;
				case "OR":
					var or = new OrExpression();
					foreach (XElement node in conditionNode.Elements())
					{
						or.Add(GetExpression(node, getValueExpression));
					}

					return or;
				case "NOT":
					return new NotExpression(GetExpression(operand1, getValueExpression));
				case "EQ":
					return new EqualExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "NE":
					return new NotEqualExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "GE":
					return new GreaterOrEqualExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "LE":
					return new LessOrEqualExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "GT":
					return new GreaterExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "LT":
					return new LessExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "LIKE":
					return new LikeExpression(getValueExpression(operand1), getValueExpression(operand2));
				case "NULL":
					return new NullExpression(getValueExpression(operand1));
				// Each param must hold exactly one child element, or Single throws. Without a
				// params element the call gets an empty sequence. The Select is deferred, so its
				// operand lambda runs only when the sequence is enumerated.
				case "METHOD_CALL":
					string methodName = conditionNode.Element("method_name").Value;
					XElement paramsNode = conditionNode.Element("params");
					IEnumerable<Value> parameters = paramsNode?.Elements("param")
												   .Select(p => { return getValueExpression(p.Elements().Single()); })
									   ?? Enumerable.Empty<Value>();
					return new MethodCallExpression((MultiPartIdentifier)methodName, parameters);

				// An unknown tag throws NotSupportedException carrying the tag name.
				default:
					throw new NotSupportedException(conditionTag);
			}
		}

		/// <summary>
		/// A property operand is looked up by name in the given dictionary, and a missing name
		/// attribute gives a Property wrapping null. A constant keeps its raw text beside the
		/// resolved value. A count splits query_reference_path on '/' without dropping empties, so
		/// "a//b" gives ["a","","b"]; with no such element the list is null.
		/// </summary>
		private static Value GetValueExpression(XElement valueNode, ParameterResolver paramResolver, Dictionary<string, QueryItemProperty> availableProperties)
		{
			switch (valueNode.Name.LocalName.ToUpperInvariant())
			{
				case "PROPERTY":
					{
						string propertyName = valueNode.Attribute("name")?.Value;
						return new Property(GetValue(availableProperties, propertyName, "Property"));
					}
				case "CONSTANT":
					{
						string untaintedValue = valueNode.Value;
						return new Constant(paramResolver.Resolve(untaintedValue), untaintedValue);
					}
				case "COUNT":
					{
						List<string> queryItemIds = valueNode.Element("query_reference_path")?.Value.Split('/').ToList();
						return new Count(queryItemIds);
					}

				default:
					throw new NotSupportedException(valueNode.Name.LocalName);
			}
		}


		/// <summary>
		/// Used for query item filters and the start reference. Each operand resolves against
		/// availableProperties unless the flag is on and the operand names query_items_xpath. Only
		/// "child::Item" is accepted, and it switches to the properties of the query item stored
		/// under the fixed key below, regrouped by name on every such operand. Any other value
		/// throws, and if that key is absent from allProps, GetValue throws KeyNotFoundException.
		/// </summary>
		private Expression ParseConditionXml(string conditionXml, ParameterResolver paramResolver,
			Dictionary<string, QueryItemProperty> availableProperties,
			Dictionary<string, Dictionary<string, QueryItemProperty>> allProps)
		{
			XElement root = ParseConditionNode(conditionXml);

			if (root == null)
			{
				return null;
			}

			return GetExpression(root, node =>
			{
				if (!EnableQueryItemsXPathOnQueryItemProcessing)
				{
					return GetValueExpression(node, paramResolver, availableProperties);
				}

				Dictionary<string, QueryItemProperty> metadataProps;
				XAttribute queryItemXPathAttribute = node.Attribute("query_items_xpath");

				if (queryItemXPathAttribute == null)
				{
					metadataProps = availableProperties;
				}
				else
				{
					if ("child::Item".Equals(queryItemXPathAttribute.Value, StringComparison.Ordinal) == true)
					{
						var itemProps = GetValue(allProps, "11BB8EB866DB47AC858B39845CACC733");
						metadataProps = itemProps.Values.ToDictionary(i => i.Name);
					}
					else
					{
						throw new ArgumentException("Invalid \"query_items_xpath\" attribute value: " + queryItemXPathAttribute.Value);
					}
				}

				return GetValueExpression(node, paramResolver, metadataProps);
			});
		}

		/// <summary>
		/// Used for non-start references. Operands resolve against the child item by default, or
		/// against the parent when query_items_xpath is "parent::Item"; any other non-empty value
		/// throws.
		/// </summary>
		private static Expression ParseConditionXml(string conditionXml, ParameterResolver paramResolver, QueryReference queryReference)
		{
			XElement root = ParseConditionNode(conditionXml);

			if (root == null)
			{
				return null;
			}

			return GetExpression(root, node =>
			{
				string nodeQueryItemsXpath = node.Attribute("query_items_xpath")?.Value;
				QueryItem queryItem;
				if (string.IsNullOrEmpty(nodeQueryItemsXpath))
				{
					queryItem = queryReference.ChildQueryItem;
				}
				else
				{
					if ("parent::Item".Equals(nodeQueryItemsXpath, StringComparison.Ordinal) == true)
					{
						queryItem = queryReference.ParentQueryItem;
					}
					else
					{
						throw new ArgumentException("Invalid query_items_xpath attribute value: " + nodeQueryItemsXpath);
					}
				}

				return GetValueExpression(node, paramResolver, queryItem.AvailableProperties);
			});
		}

		/// <summary>
		/// Returns null for null or empty XML, or when the root element is not condition. Otherwise
		/// it validates and returns the first descendant element, which is the first child of
		/// condition; preserved whitespace never shows up here because Descendants yields only
		/// elements.
		/// </summary>
		private static XElement ParseConditionNode(string conditionXml)
		{
			if (string.IsNullOrEmpty(conditionXml))
			{
				return null;
			}

			XDocument xmlDoc = XDocument.Parse(conditionXml, LoadOptions.PreserveWhitespace);
			ValidateXml(xmlDoc, FilterXmlSchema);

			var condition = xmlDoc.Element("condition");
			if (condition == null)
			{
				return null;
			}

			var root = condition.Descendants().FirstOrDefault();
			return root;
		}


		#region [CodeAnalysis]

		/// <summary>
		/// Reads the named XSD from embedded resources on each call. Every message sent to the
		/// handler, warnings as well as errors, is collected, and any collected message raises one
		/// XmlSchemaValidationException listing them all.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "Filterxml", Justification = "`filter_xml` is node name in XML")]
		[SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times")]

		#endregion
		private static void ValidateXml(XDocument xmlDoc, string schemaResourceName)
		{
			var schemaSet = new XmlSchemaSet();
			using (Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(schemaResourceName))
			using (XmlReader schemaReader = XmlReader.Create(schemaStream))
			{
				schemaSet.Add(null, schemaReader);
			}
			var errorBuilder = new System.Text.StringBuilder();
			xmlDoc.Validate(schemaSet, (sender, args) => { errorBuilder.AppendLine(args.Message); });
			if (errorBuilder.Length > 0)
			{
				throw new XmlSchemaValidationException("Filter_xml field validation failed: \n" + errorBuilder);
			}
		}

		/// <summary>
		/// A null or empty key returns default without a lookup, which is null for reference types.
		/// A missing key throws KeyNotFoundException when no kind is given; otherwise it throws
		/// ArgumentException, e.g. kind "Property" and key "abc" give "Property abc not found".
		/// </summary>
		private static TValue GetValue<TValue>(Dictionary<string, TValue> map, string key, string collectionKind = null)
		{
			if (string.IsNullOrEmpty(key))
			{
				return default(TValue);
			}
			if (!map.TryGetValue(key, out TValue value))
			{
				if (string.IsNullOrEmpty(collectionKind))
				{
					throw new KeyNotFoundException(key + " key not found");
				}
				else
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "{0} {1} not found", collectionKind, key));
				}
			}
			return value;
		}
		#endregion private methods
	}
}
