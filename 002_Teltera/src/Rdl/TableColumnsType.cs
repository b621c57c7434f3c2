/*
 * Wraps the TableColumn elements of an RDL table so the object can be serialized by XmlSerializer
 * and also used like a collection. The serializer reads and writes the public x__ field. The
 * helper members all go through the TableColumnCollection property, which creates an empty list on
 * first use, so none of them meets a null list.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using System.Collections;
namespace Rdl {
	[System.Xml.Serialization.XmlTypeAttribute(TypeName = "TableColumnsType", Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
	[System.Serializable()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class TableColumnsType {
		[XmlAnyAttribute()]
		public XmlAttribute[] AnyAttr;
		[System.Xml.Serialization.XmlElementAttribute(Type = typeof(TableColumnType), ElementName = "TableColumn", IsNullable = false, Form = XmlSchemaForm.Qualified, Namespace = "http://schemas.microsoft.com/sqlserver/reporting/2005/01/reportdefinition")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
		public TableColumnTypeCollection x__TableColumnCollection;
		[XmlIgnore()]
		public TableColumnTypeCollection TableColumnCollection {
			get {
				if ((this.x__TableColumnCollection == null)) {
					this.x__TableColumnCollection = new TableColumnTypeCollection();
				}
				return this.x__TableColumnCollection;
			}
			set {
				this.x__TableColumnCollection = value;
			}
		}
		#region Collection Helpers
		/// <summary>
		/// DispId -4 is the COM enumerator id, so COM clients can enumerate the columns. C# foreach
		/// also works through this public method.
		/// </summary>
		[System.Runtime.InteropServices.DispId(-4)]
		public IEnumerator GetEnumerator() {
			return this.TableColumnCollection.GetEnumerator();
		}
		public TableColumnType Add(TableColumnType obj) {
			return ((TableColumnType)(this.TableColumnCollection.Add(obj)));
		}
		[XmlIgnore()]
		public TableColumnType this[int index] {
			get {
				return ((TableColumnType)(this.TableColumnCollection[index]));
			}
		}
		[XmlIgnore()]
		public int Count {
			get {
				return this.TableColumnCollection.Count;
			}
		}
		public void Clear() {
			this.TableColumnCollection.Clear();
		}
		/// <summary>
		/// Reads the item first and then removes it by value, so the returned column is the one
		/// that was at the index. If the read fails, nothing is removed.
		/// </summary>
		public TableColumnType Remove(int index) {
			TableColumnType current = this[index];
			this.TableColumnCollection.Remove(current);
			return current;
		}
		/// <summary>
		/// Goes through ArrayList.Remove, which removes the first item equal to obj and does
		/// nothing when none matches.
		/// </summary>
		public void Remove(object obj) {
			((ArrayList)(this.TableColumnCollection)).Remove(obj);
		}
		#endregion
    }
}
