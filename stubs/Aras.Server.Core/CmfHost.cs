// Stand-in for the PLM server core: what the CMF public API (part 004) calls on it. Content types are
// read from the store's cmf_* metadata item types: cmf_ContentType (linked_item_type: the document's
// item type), its cmf_ElementType rows (name, parent), their cmf_PropertyType and cmf_ElementBinding rows
// (reference_type, reference_required) and the bindings' cmf_PropertyBinding rows (property,
// reference_type_property, read_only).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Aras.Server.Core
{
	/// <summary>The server's method cache; the content type metadata is read without it here.</summary>
	public interface ICacheMethod
	{
	}

	public partial interface ICallContextInternal
	{
		ICacheMethod CacheMethod { get; }
	}

	public partial class CallContextInternal
	{
		public ICacheMethod CacheMethod
		{
			get { return null; }
		}
	}

	public sealed partial class GuidModule
	{
		private static readonly Regex IdRegex = new Regex("^[0-9A-F]{32}$", RegexOptions.Compiled);

		/// <summary>An id is 32 upper-case hex digits; an invalid one throws when doThrowException is set.</summary>
		public static bool IsIdValid(string itemId, bool doThrowException)
		{
			var valid = itemId != null && itemId.Length == 32 && IdRegex.IsMatch(itemId);
			if (!valid && doThrowException)
				throw new ArgumentException("\"" + itemId + "\" is not a valid id");
			return valid;
		}
	}

	public static class FaultCodes
	{
		public static readonly XmlQualifiedName GetItem_NoItemsFound = new XmlQualifiedName("0");
	}

	public static partial class Soap
	{
		/// <summary>Makes doc a fault with the code and message; the legacy text goes in its detail.</summary>
		public static void SetErrorMessage(XmlDocument doc, XmlQualifiedName faultCode, string faultString, string legacyFaultString)
		{
			SetFault(doc, faultCode.IsEmpty ? null : faultCode.ToString(), faultString);
			var detail = doc.SelectSingleNode("//*[local-name()='Fault']/detail");
			if (detail != null)
				detail.InnerText = legacyFaultString ?? "";
		}
	}

	public enum PermissionType
	{
		Read,
		Update,
		Delete,
		Discover
	}

	public class FailedPermissionDetails
	{
		public FailedPermissionDetails(PermissionType permissionType, string itemTypeName, IList<string> ids)
		{
			PermissionType = permissionType;
			ItemTypeName = itemTypeName;
			Ids = ids ?? new List<string>();
		}

		public PermissionType PermissionType { get; }
		public string ItemTypeName { get; }
		public IList<string> Ids { get; }
	}

	public class InsufficientPermissionsException : InnovatorServerException
	{
		private InsufficientPermissionsException(string message) : base(message)
		{
		}

		public FailedPermissionDetails Details { get; private set; }

		public static InsufficientPermissionsException Create(IErrorLookup errorLookup, FailedPermissionDetails details)
		{
			return new InsufficientPermissionsException(errorLookup.Lookup("SOAP_InsufficientPermissions", details.PermissionType, details.ItemTypeName, string.Join(",", details.Ids)))
			{
				Details = details
			};
		}
	}

	public class ContentElementPropertyType
	{
		public string Id { get; internal set; }
		public string Name { get; internal set; }
	}

	public class ContentElementPropertyBindingType
	{
		public string PropertyId { get; internal set; }
		public string ReferenceTypePropertyId { get; internal set; }
		public bool ReadOnly { get; internal set; }
	}

	public class ContentElementBindingType
	{
		public ItemTypeInfo ReferenceType { get; internal set; }
		public bool ReferenceRequired { get; internal set; }
		public List<ContentElementPropertyBindingType> ContentElementPropertyBindingTypes { get; } = new List<ContentElementPropertyBindingType>();
	}

	public class ContentElementType
	{
		public string Id { get; internal set; }
		public string Name { get; internal set; }
		public string ParentId { get; internal set; }
		public List<ContentElementPropertyType> ContentElementPropertyTypes { get; } = new List<ContentElementPropertyType>();
		public List<ContentElementBindingType> ContentElementBindingTypes { get; } = new List<ContentElementBindingType>();
	}

	/// <summary>A content type: its document (linked) item type and its element types.</summary>
	public class ContentTypeInfo
	{
		public ItemTypeInfo LinkedItemType { get; private set; }
		public List<ContentElementType> ContentElementTypes { get; } = new List<ContentElementType>();

		public static ArrayList GetKey(string linkedItemTypeId)
		{
			return new ArrayList { "ContentTypeInfo", linkedItemTypeId };
		}

		/// <summary>Reads the content type whose documents are items of the type linkedItemTypeId.</summary>
		public static ContentTypeInfo InitContentTypeInfo(string linkedItemTypeId, IInnovatorDatabase database, ICacheItemType cacheItemType, ICacheMethod cacheMethod)
		{
			var info = new ContentTypeInfo { LinkedItemType = cacheItemType.GetItemTypeFromCache(CriteriaType.ById, linkedItemTypeId) };
			foreach (var row in Select(database, "CMF_CONTENTTYPE", "[linked_item_type]", linkedItemTypeId))
			{
				foreach (var elementRow in Select(database, "CMF_ELEMENTTYPE", "[source_id]", row["id"]))
				{
					var elementType = new ContentElementType { Id = elementRow["id"], Name = elementRow["name"], ParentId = elementRow["parent"] };
					foreach (var propertyRow in Select(database, "CMF_PROPERTYTYPE", "[source_id]", elementType.Id))
						elementType.ContentElementPropertyTypes.Add(new ContentElementPropertyType { Id = propertyRow["id"], Name = propertyRow["name"] });
					foreach (var bindingRow in Select(database, "CMF_ELEMENTBINDING", "[source_id]", elementType.Id))
					{
						var binding = new ContentElementBindingType
						{
							ReferenceType = cacheItemType.GetItemTypeFromCache(CriteriaType.ById, bindingRow["reference_type"]),
							ReferenceRequired = bindingRow["reference_required"] == "1"
						};
						foreach (var propertyBindingRow in Select(database, "CMF_PROPERTYBINDING", "[source_id]", bindingRow["id"]))
							binding.ContentElementPropertyBindingTypes.Add(new ContentElementPropertyBindingType
							{
								PropertyId = propertyBindingRow["property"],
								ReferenceTypePropertyId = propertyBindingRow["reference_type_property"],
								ReadOnly = propertyBindingRow["read_only"] == "1"
							});
						elementType.ContentElementBindingTypes.Add(binding);
					}
					info.ContentElementTypes.Add(elementType);
				}
			}
			return info;
		}

		/// <summary>The rows of a metadata table whose column has the value, as column name to text.</summary>
		internal static List<Dictionary<string, string>> Select(IInnovatorDatabase database, string instanceData, string column, string value)
		{
			var parameters = new InnovatorDBCommandParameterCollection();
			var sql = "SELECT * FROM " + database.GetTableName(instanceData);
			if (column != null)
			{
				parameters.Add("@value", InnovatorDataType.String, value);
				sql += " WHERE " + column + " = @value";
			}
			var rows = database.ExecuteSelectCommand(sql, parameters);
			var result = new List<Dictionary<string, string>>();
			for (rows.MoveFirst(); !rows.Eof; rows.MoveNext())
				result.Add(rows.Table.Columns.Cast<System.Data.DataColumn>().ToDictionary(c => c.ColumnName,
					c => Convert.ToString(rows[c.ColumnName] == DBNull.Value ? null : rows[c.ColumnName], CultureInfo.InvariantCulture), StringComparer.OrdinalIgnoreCase));
			return result;
		}
	}

	public class ContentTypeListEntry
	{
		public string LinkedItemTypeId { get; internal set; }
	}

	/// <summary>The content types there are, by their linked item types.</summary>
	public class ContentTypeList
	{
		public List<ContentTypeListEntry> ContentTypeInfoList { get; } = new List<ContentTypeListEntry>();

		public static ArrayList GetKey()
		{
			return new ArrayList { "ContentTypeList" };
		}

		public static ContentTypeList GetInstance(IInnovatorDatabase database)
		{
			var list = new ContentTypeList();
			foreach (var row in ContentTypeInfo.Select(database, "CMF_CONTENTTYPE", null, null))
				list.ContentTypeInfoList.Add(new ContentTypeListEntry { LinkedItemTypeId = row["linked_item_type"] });
			return list;
		}
	}
}
