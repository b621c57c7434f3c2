/*
 * Builds a tree of matching element references from a nested element request whose properties
 * carry search conditions. Each conditioned property is queried through the Innovator context for
 * matching element reference ids, and the ids from one element's conditions are intersected.
 * Matches found under child relationships are lifted to their parent references with one batched
 * AML request per level. Each match is held as a Chain, a stack whose top is the outermost element
 * reached so far, and chains from sibling branches are kept only where their tops share a
 * reference id. A null list passed up through the chain-building methods means the request has no
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aras.CMF.PublicAPI.Models;

namespace Aras.CMF.PublicAPI
{
	internal class ConditionModule
	{
		private readonly IInnovatorContext innovator;

		public ConditionModule(IInnovatorContext innovator)
		{
			this.innovator = innovator;
		}

		/// <summary>
		/// Returns null when no element in the request has a condition. When conditions exist but
		/// nothing matches, it throws ItemNotFoundException only if the source item has neither an
		/// id nor an idlist attribute, and otherwise returns null.
		/// </summary>
		public List<TreeNode> GetConditionTree(ElementInfoModel sourceModel,
			IContentTypeInfo contentTypeInfo)
		{
			List<TreeNode> root = null;

			if (RequestHasConditions(sourceModel))
			{
				List<Chain> chains = GenerateChainsForElement(
					sourceModel, sourceModel.DocumentId, contentTypeInfo);

				if (chains != null && chains.Count > 0)
				{
					root = GenerateConditionTree(chains, sourceModel);
				}
				else
				{
					string id = sourceModel.SourceItem.getAttribute("id");
					string idlist = sourceModel.SourceItem.getAttribute("idlist");

					if (string.IsNullOrEmpty(id) && string.IsNullOrEmpty(idlist))
					{
						throw new Aras.Server.Core.ItemNotFoundException();
					}
				}
			}

			return root;
		}

		/// <summary>
		/// Pops each chain's top into a root node, reusing an existing root with the same id and
		/// type (ignoring case), so every chain is empty afterwards.
		/// </summary>
		private List<TreeNode> GenerateConditionTree(List<Chain> chains, ElementInfoModel sourceModel)
		{
			var root = new List<TreeNode>();

			foreach (var chain in chains)
			{
				var rootElement = chain.Pop();

				var treeNode = root.FirstOrDefault(x => string.Equals(x.Id, rootElement.ReferenceId, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(x.Type, rootElement.ElementType, StringComparison.OrdinalIgnoreCase));

				if (treeNode == null)
				{
					treeNode = new TreeNode(rootElement.ReferenceId, rootElement.ElementType);
					root.Add(treeNode);
				}

				GenerateTreeForNode(treeNode, chain);
			}

			return root;
		}

		/// <summary>
		/// Recursion depth equals the chain's remaining length. For example, chains [A,B] and [A,C]
		/// (top first) give root A with children B and C.
		/// </summary>
		private void GenerateTreeForNode(TreeNode node, Chain chain)
		{
			if (chain.Count == 0)
			{
				return;
			}

			var currentElement = chain.Pop();

			var treeNode = node.Children
				.FirstOrDefault(x => string.Equals(x.Id, currentElement.ReferenceId, StringComparison.OrdinalIgnoreCase) &&
					string.Equals(x.Type, currentElement.ElementType, StringComparison.OrdinalIgnoreCase));

			if (treeNode == null)
			{
				treeNode = new TreeNode(currentElement.ReferenceId, currentElement.ElementType);
				node.Children.Add(treeNode);
			}

			GenerateTreeForNode(treeNode, chain);
		}

		/// <summary>
		/// Relationship chains are built first, then each property match of this element starts a
		/// one-element chain. If this element has no conditioned property, the relationship chains
		/// are returned unchanged.
		/// </summary>
		internal List<Chain> GenerateChainsForElement(ElementInfoModel sourceModel, string documentId, 
			IContentTypeInfo contentTypeInfo)
		{
			var chains = new List<Chain>();

			chains = ParseRelationships(sourceModel, documentId, contentTypeInfo);

			if (chains == null)
			{
				return null;
			}

			var reults = GetElementsByPropertyConditions(sourceModel, documentId);

			if (reults == null)
			{
				return null;
			}

			if (reults.Count > 0)
			{
				// An empty match list reaches here only when no property has a condition, because
				// any condition without matches already returned null.
				var chainsFromProperties = reults.Select(x => new Chain(x)).ToList();

				chains = chains.Count > 0 ?
					MergeChains(chains, chainsFromProperties) :
					chainsFromProperties;

				if (chains.Count == 0)
				{
					return null;
				}
			}

			return chains;
		}

		/// <summary>
		/// Recursively parses one element request of the relationship type.
		/// </summary>
		/// <returns>Chains list for parsed element.</returns>
		private List<Chain> ParseRelationships(ElementInfoModel sourceModel, string documentId, 
			IContentTypeInfo contentTypeInfo)
		{
			// The first child with matches supplies the chains. Each later child's chains are
			// merged in, and an empty merge fails the whole request with null. A child with an
			// empty, non-null list is skipped.
			var chains = new List<Chain>();

			foreach (var childElement in sourceModel.Relationships)
			{
				var childChains = GenerateChainsForElement(
					childElement, documentId, contentTypeInfo);

				if (childChains == null)
				{
					return null;
				}

				if (childChains.Count == 0)
				{
					continue;
				}

				childChains = AddParentElementsToChains(childChains, childElement, contentTypeInfo);

				if (chains.Count > 0)
				{
					chains = MergeChains(chains, childChains);

					if (chains.Count == 0)
					{
						return null;
					}
				}
				else
				{
					chains = childChains;
				}
			}

			return chains;
		}

		private List<Chain> AddParentElementsToChains(List<Chain> chains, 
			ElementInfoModel sourceModel, IContentTypeInfo contentTypeInfo)
		{
			// Sends one batched request for the distinct top ids. Each kept chain gets a new top
			// whose type is the parent content element type of the child's element type.
			var query = GetRequestForParentElements(chains, sourceModel);
			var result = innovator.applyAML(query);
			var chainsToRemove = new List<Chain>();

			var childContentElementType = contentTypeInfo.GetContentElementTypeByName(sourceModel.ElementType);
			var parentContentElementType = contentTypeInfo.GetContentElementTypeById(childContentElementType.ParentId);

			foreach (var chain in chains)
			{
				var elementId = chain.Peek().ReferenceId;
				// The element id is placed into the XPath text as it stands.
				var parentElement = result.getItemsByXPath("//Item[reference_id='" + elementId + "']");

				// A chain is dropped when its top matches no item, matches several, or has an
				// empty parent_reference_id. Removal waits until after the loop so the list is not
				// changed while it is being enumerated.
				if (parentElement != null && parentElement.getItemCount() == 1)
				{
					var parentElementId = parentElement.getItemByIndex(0).getProperty("parent_reference_id");

					if (!string.IsNullOrEmpty(parentElementId))
					{
						chain.Push(new ElementInfoModel(
							parentElementId, 
						    parentContentElementType.Name) 
						);
						continue;
					}
				}

				chainsToRemove.Add(chain);
			}

			foreach (var chain in chainsToRemove)
			{
				chains.Remove(chain);
			}

			return chains;
		}

		private string GetRequestForParentElements(List<Chain> chains, ElementInfoModel sourceModel)
		{
			var query = string.Empty;

			var chainsHeadIds = chains
				.Select(x => x.Peek().ReferenceId)
				.Distinct()
				.ToList();

			foreach (var chainHeadId in chainsHeadIds)
			{
				var request = innovator.newItem(sourceModel.ElementType, "get");
				request.setProperty("reference_id", chainHeadId);
				request.setAttribute("select", "parent_reference_id, reference_id");
				query += request.node.OuterXml;
			}

			return "<AML>" + query + "</AML>";
		}

		/// <summary>
		/// Keeps only chains whose top id occurs in both lists, then joins them. For example, first
		/// tops {1,2} and second tops {2,3} leave the chains topped by 2 from both lists.
		/// </summary>
		private static List<Chain> MergeChains(List<Chain> firstArray, List<Chain> secondArray)
		{
			var firstArrayHeadsIds = firstArray
				.Select(x => x.Peek().ReferenceId)
				.Distinct()
				.ToList();

			var secondArrayHeadsIds = secondArray
				.Select(x => x.Peek().ReferenceId)
				.Distinct()
				.ToList();

			var commonHeadsIds = firstArrayHeadsIds.Intersect(secondArrayHeadsIds);

			firstArray = firstArray.Where(x => commonHeadsIds
				.Contains(x.Peek().ReferenceId)).ToList();

			secondArray = secondArray.Where(x => commonHeadsIds
				.Contains(x.Peek().ReferenceId)).ToList();

			return firstArray.Concat(secondArray).ToList();
		}

		/// <summary>
		/// Intersects the id lists of all conditioned properties. For example, {a,b,c} and {b,c,d}
		/// give {b,c}. A condition with no matches, or an empty intersection, returns null.
		/// </summary>
		internal List<ElementInfoModel> GetElementsByPropertyConditions(ElementInfoModel sourceModel, string documentId)
		{
			var result = new List<string>();

			foreach (var property in sourceModel.Properties)
			{
				if (!string.IsNullOrEmpty(property.Condition))
				{
					var relationshipIds = GetRefenceIdsByConditions(property, documentId);

					if (relationshipIds.Count == 0)
					{
						return null;
					}

					if (result.Count > 0)
					{
						result = result.Intersect(relationshipIds).ToList();

						if (result.Count == 0)
						{
							return null;
						}
					}
					else
					{
						result = relationshipIds;
					}
				}
			}

			return result.Select(x => new ElementInfoModel(x, sourceModel.ElementType)).ToList();
		}

		/// <summary>
		/// Builds a get on the property's type that compares "value" using the property's
		/// condition. It is limited to the document through source_id when an id is given. A
		/// response for which HasZeroFault is true gives an empty list.
		/// </summary>
		private List<string> GetRefenceIdsByConditions(PropertyInfoModel property, string documentId)
		{
			var result = new List<string>();
			var request = innovator.newItem(property.TypeName, "get");
			request.setAttribute("select", "element_reference_id");
			request.setProperty("value", property.Value);
			request.setPropertyCondition("value", property.Condition);

			if (!string.IsNullOrEmpty(documentId))
			{
				request.setProperty("source_id", documentId);
			}
			
			var response = request.apply();

			if (Server.Core.Soap.HasZeroFault(response.dom))
			{
				return result;
			}

			for (int i = 0;i < response.getItemCount(); i++)
			{
				var elementInfo = response.getItemByIndex(i);
				result.Add(elementInfo.getProperty("element_reference_id"));
			}

			return result;
		}

		/// <summary>
		/// Check any element and their relationships has conditions of search by property value.
		/// </summary>
		internal bool RequestHasConditions(ElementInfoModel sourceModel)
		{
			if (sourceModel.Properties.Any(x => !string.IsNullOrEmpty(x.Condition)))
			{
				return true;
			}

			foreach (var childElement in sourceModel.Relationships)
			{
				if (RequestHasConditions(childElement))
				{
					return true;
				}
			}

			return false;
		}	
	}

	/// <summary>
	/// Stack of elements from the innermost match at the bottom to the outermost parent reached so
	/// far at the top, which Peek returns.
	/// </summary>
	internal class Chain : Stack<ElementInfoModel>
	{
		public Chain()
			: base()
		{
		}

		public Chain(ElementInfoModel element)
		{
			Push(element);
		}
	}
}
