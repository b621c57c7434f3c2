/*
 * Strongly typed list wrappers over ArrayList, one per element kind. Each wrapper adds typed Add,
 * Insert, Remove and a typed indexer that pass straight to the base list; reads cast the stored
 * object back to the element type. No wrapper keeps state beyond the base list, so storage,
 * ordering and capacity all come from ArrayList. Every wrapper whose element is not string also
 * offers a parameterless Add that appends a fixed default, such as false, 0 or a new instance, and
 * returns it. The typed members hide ArrayList's members rather than override them, so code
 * holding an ArrayList or IList reference can store any object, and the typed indexer then throws
 * InvalidCastException on reading it.
 */
namespace Rdl {
	/// <summary>
	/// List of strings. Serializable lets the runtime serializer write the list together with its
	/// items. EditorBrowsable Advanced only hides the type from code completion in editors that
	/// honour it and has no effect at run time.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class BottomMarginCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Appends obj at the end and hands back the same reference, so a caller can add and use
		/// the value in one expression. A null string is accepted and stored as null.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// ArrayList.Insert shifts later items up by one. index must lie in 0..Count: inserting at
		/// Count appends, and any other value throws ArgumentOutOfRangeException.
		/// </summary>
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Removes only the first item equal to obj by string value. If nothing matches, the list
		/// stays as it is and no exception is raised.
		/// </summary>
		public void Remove(string obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// new hides the object indexer only for code that sees this type; through an ArrayList
		/// reference the untyped indexer is used instead. An index outside 0..Count-1 throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public new string this[int index] {
			get {
				// Throws InvalidCastException if a non-string was stored through the base list's
				// untyped members.
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of Operator values, each held as an object in the base list.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class OperatorCollection : System.Collections.ArrayList {
		
		public Operator Add(Operator obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends Operator.Equal as the default and returns it. For example, on an empty list
		/// Count becomes 1 and this[0] is Operator.Equal.
		/// </summary>
		public Operator Add() {
			return this.Add(Operator.Equal);
		}
		public void Insert(int index, Operator obj) {
			base.Insert(index, obj);
		}
		public void Remove(Operator obj) {
			base.Remove(obj);
		}
		public new Operator this[int index] {
			get {
				// Casts the stored object back to Operator.
				return ((Operator)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings, built the same way as the other string wrappers in this namespace.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class RotationCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Returns its argument unchanged after appending it, so Count grows by exactly one per
		/// call.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of StaticSeriesType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class StaticSeriesTypeCollection : System.Collections.ArrayList {
		
		public StaticSeriesType Add(StaticSeriesType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Constructs a default StaticSeriesType, appends it and returns it, so the caller can fill
		/// in its members after adding. Two calls add two separate entries.
		/// </summary>
		public StaticSeriesType Add() {
			return this.Add(new StaticSeriesType());
		}
		public void Insert(int index, StaticSeriesType obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Matching uses Equals on the stored items, and only the first match is removed.
		/// </summary>
		public void Remove(StaticSeriesType obj) {
			base.Remove(obj);
		}
		public new StaticSeriesType this[int index] {
			get {
				return ((StaticSeriesType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class FontFamilyCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Duplicates are allowed, so removing one entry of a string added twice leaves the other
		/// in place.
		/// </summary>
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class CodeCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Items keep the order in which they are added unless Insert places one elsewhere.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of StaticRowsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class StaticRowsTypeCollection : System.Collections.ArrayList {
		
		public StaticRowsType Add(StaticRowsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a freshly constructed StaticRowsType and returns it for further setup.
		/// </summary>
		public StaticRowsType Add() {
			return this.Add(new StaticRowsType());
		}
		public void Insert(int index, StaticRowsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(StaticRowsType obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// The cast throws InvalidCastException if the slot holds an object of another type.
		/// </summary>
		public new StaticRowsType this[int index] {
			get {
				return ((StaticRowsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of DetailDataElementOutput values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DetailDataElementOutputCollection : System.Collections.ArrayList {
		
		public DetailDataElementOutput Add(DetailDataElementOutput obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// The default appended here is DetailDataElementOutput.Output.
		/// </summary>
		public DetailDataElementOutput Add() {
			return this.Add(DetailDataElementOutput.Output);
		}
		public void Insert(int index, DetailDataElementOutput obj) {
			base.Insert(index, obj);
		}
		public void Remove(DetailDataElementOutput obj) {
			base.Remove(obj);
		}
		public new DetailDataElementOutput this[int index] {
			get {
				return ((DetailDataElementOutput)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values. Each bool is boxed on the way in and unboxed on every read.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class KeepTogetherCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it, so the result of this call is always false.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Only the earliest equal value is removed; for example, [false, true, true] after
		/// Remove(true) becomes [false, true].
		/// </summary>
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		public new bool this[int index] {
			get {
				// Unboxing a null slot, which can only get there through the base list, throws
				// NullReferenceException rather than giving false.
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of int values, boxed in the base list.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class GroupsBeforeRowHeadersCollection : System.Collections.ArrayList {
		
		public int Add(int obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends 0 and returns it.
		/// </summary>
		public int Add() {
			return this.Add(0);
		}
		public void Insert(int index, int obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Removes by value, not by position: on [5, 0, 7], Remove(0) drops the 0 and leaves [5,
		/// 7], whereas the inherited RemoveAt(0) would drop the 5.
		/// </summary>
		public void Remove(int obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// Here the int argument is the position, unlike the int passed to Add, Insert and Remove,
		/// which is the stored value.
		/// </summary>
		public new int this[int index] {
			get {
				return ((int)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ReportNameCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// The string comparison is by value, so a different instance with the same text also
		/// matches.
		/// </summary>
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings. The values are kept as text; no numeric parsing happens here.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class MinCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Accepts any string, including an empty one.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DataTransformCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Stores the string as given, without trimming or validation.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of DataGroupingType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DataGroupingTypeCollection : System.Collections.ArrayList {
		
		public DataGroupingType Add(DataGroupingType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default DataGroupingType and returns it.
		/// </summary>
		public DataGroupingType Add() {
			return this.Add(new DataGroupingType());
		}
		public void Insert(int index, DataGroupingType obj) {
			base.Insert(index, obj);
		}
		public void Remove(DataGroupingType obj) {
			base.Remove(obj);
		}
		public new DataGroupingType this[int index] {
			get {
				return ((DataGroupingType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class FillPageCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		public new bool this[int index] {
			get {
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of TableGroupType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class TableGroupTypeCollection : System.Collections.ArrayList {
		
		public TableGroupType Add(TableGroupType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default TableGroupType and returns it.
		/// </summary>
		public TableGroupType Add() {
			return this.Add(new TableGroupType());
		}
		public void Insert(int index, TableGroupType obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// If obj is not found, nothing is removed and no exception is raised.
		/// </summary>
		public void Remove(TableGroupType obj) {
			base.Remove(obj);
		}
		public new TableGroupType this[int index] {
			get {
				return ((TableGroupType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of DynamicColumnsRowsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DynamicColumnsRowsTypeCollection : System.Collections.ArrayList {
		
		public DynamicColumnsRowsType Add(DynamicColumnsRowsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default DynamicColumnsRowsType and returns it.
		/// </summary>
		public DynamicColumnsRowsType Add() {
			return this.Add(new DynamicColumnsRowsType());
		}
		public void Insert(int index, DynamicColumnsRowsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(DynamicColumnsRowsType obj) {
			base.Remove(obj);
		}
		public new DynamicColumnsRowsType this[int index] {
			get {
				return ((DynamicColumnsRowsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class PromptCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			// An index beyond Count throws ArgumentOutOfRangeException; on an empty list, only
			// index 0 is valid.
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class TextDecorationCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// Setting an index outside 0..Count-1 throws ArgumentOutOfRangeException instead of
		/// growing the list.
		/// </summary>
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of UserSortType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class UserSortTypeCollection : System.Collections.ArrayList {
		
		public UserSortType Add(UserSortType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default UserSortType and returns it.
		/// </summary>
		public UserSortType Add() {
			return this.Add(new UserSortType());
		}
		public void Insert(int index, UserSortType obj) {
			base.Insert(index, obj);
		}
		public void Remove(UserSortType obj) {
			base.Remove(obj);
		}
		public new UserSortType this[int index] {
			get {
				return ((UserSortType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings, kept as text with no numeric conversion here.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class MajorIntervalCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings, held in the order of Add and Insert calls.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class GroupExpressionCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		/// <summary>
		/// Removal shifts later items down by one, so indexes taken before the call may then point
		/// at different entries.
		/// </summary>
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of ParameterType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ParameterTypeCollection : System.Collections.ArrayList {
		
		public ParameterType Add(ParameterType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default ParameterType and returns it.
		/// </summary>
		public ParameterType Add() {
			return this.Add(new ParameterType());
		}
		public void Insert(int index, ParameterType obj) {
			base.Insert(index, obj);
		}
		public void Remove(ParameterType obj) {
			base.Remove(obj);
		}
		public new ParameterType this[int index] {
			get {
				return ((ParameterType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of MatrixColumnsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class MatrixColumnsTypeCollection : System.Collections.ArrayList {
		
		public MatrixColumnsType Add(MatrixColumnsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default MatrixColumnsType and returns it.
		/// </summary>
		public MatrixColumnsType Add() {
			return this.Add(new MatrixColumnsType());
		}
		public void Insert(int index, MatrixColumnsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(MatrixColumnsType obj) {
			base.Remove(obj);
		}
		public new MatrixColumnsType this[int index] {
			get {
				return ((MatrixColumnsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of StaticRowType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class StaticRowTypeCollection : System.Collections.ArrayList {
		
		public StaticRowType Add(StaticRowType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default StaticRowType and returns it.
		/// </summary>
		public StaticRowType Add() {
			return this.Add(new StaticRowType());
		}
		public void Insert(int index, StaticRowType obj) {
			base.Insert(index, obj);
		}
		public void Remove(StaticRowType obj) {
			base.Remove(obj);
		}
		public new StaticRowType this[int index] {
			get {
				return ((StaticRowType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DefaultCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// Returns the same string it was given.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of ReportParametersType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ReportParametersTypeCollection : System.Collections.ArrayList {
		
		public ReportParametersType Add(ReportParametersType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default ReportParametersType and returns it.
		/// </summary>
		public ReportParametersType Add() {
			return this.Add(new ReportParametersType());
		}
		public void Insert(int index, ReportParametersType obj) {
			base.Insert(index, obj);
		}
		public void Remove(ReportParametersType obj) {
			base.Remove(obj);
		}
		public new ReportParametersType this[int index] {
			get {
				return ((ReportParametersType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class NoRowsCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of ListType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class ListTypeCollection : System.Collections.ArrayList {
		
		public ListType Add(ListType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default ListType and returns it.
		/// </summary>
		public ListType Add() {
			return this.Add(new ListType());
		}
		public void Insert(int index, ListType obj) {
			base.Insert(index, obj);
		}
		public void Remove(ListType obj) {
			base.Remove(obj);
		}
		public new ListType this[int index] {
			get {
				return ((ListType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class FixedHeaderCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// Reads unbox the stored object; writes box the value again, so a set at index i replaces
		/// the old entry instead of changing it in place.
		/// </summary>
		public new bool this[int index] {
			get {
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DataSourceNameCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class CellDataElementNameCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class FilterExpressionCollection : System.Collections.ArrayList {
		
		/// <summary>
		/// The string is stored as given; nothing here checks or evaluates it.
		/// </summary>
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of AxisType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class AxisTypeCollection : System.Collections.ArrayList {
		
		public AxisType Add(AxisType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default AxisType and returns it.
		/// </summary>
		public AxisType Add() {
			return this.Add(new AxisType());
		}
		public void Insert(int index, AxisType obj) {
			base.Insert(index, obj);
		}
		public void Remove(AxisType obj) {
			base.Remove(obj);
		}
		public new AxisType this[int index] {
			get {
				return ((AxisType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings. Nothing here enforces unique names, so the same text can appear more than
	/// once.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class NameCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of DetailsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DetailsTypeCollection : System.Collections.ArrayList {
		
		public DetailsType Add(DetailsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default DetailsType and returns it.
		/// </summary>
		public DetailsType Add() {
			return this.Add(new DetailsType());
		}
		public void Insert(int index, DetailsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(DetailsType obj) {
			base.Remove(obj);
		}
		public new DetailsType this[int index] {
			get {
				return ((DetailsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of Direction values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DirectionCollection : System.Collections.ArrayList {
		
		public Direction Add(Direction obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// The default appended here is Direction.Ascending.
		/// </summary>
		public Direction Add() {
			return this.Add(Direction.Ascending);
		}
		public void Insert(int index, Direction obj) {
			base.Insert(index, obj);
		}
		public void Remove(Direction obj) {
			base.Remove(obj);
		}
		public new Direction this[int index] {
			get {
				return ((Direction)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class LabelFieldCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class VisibleCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		public new bool this[int index] {
			get {
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of RowGroupingsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class RowGroupingsTypeCollection : System.Collections.ArrayList {
		
		public RowGroupingsType Add(RowGroupingsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default RowGroupingsType and returns it.
		/// </summary>
		public RowGroupingsType Add() {
			return this.Add(new RowGroupingsType());
		}
		public void Insert(int index, RowGroupingsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(RowGroupingsType obj) {
			base.Remove(obj);
		}
		public new RowGroupingsType this[int index] {
			get {
				return ((RowGroupingsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of Source values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class SourceCollection : System.Collections.ArrayList {
		
		public Source Add(Source obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// The default appended here is Source.External.
		/// </summary>
		public Source Add() {
			return this.Add(Source.External);
		}
		public void Insert(int index, Source obj) {
			base.Insert(index, obj);
		}
		public void Remove(Source obj) {
			base.Remove(obj);
		}
		public new Source this[int index] {
			get {
				return ((Source)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings, stored as text.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class HeightCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class InterlacedCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		public new bool this[int index] {
			get {
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of PageHeaderFooterType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class PageHeaderFooterTypeCollection : System.Collections.ArrayList {
		
		public PageHeaderFooterType Add(PageHeaderFooterType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default PageHeaderFooterType and returns it.
		/// </summary>
		public PageHeaderFooterType Add() {
			return this.Add(new PageHeaderFooterType());
		}
		public void Insert(int index, PageHeaderFooterType obj) {
			base.Insert(index, obj);
		}
		public void Remove(PageHeaderFooterType obj) {
			base.Remove(obj);
		}
		public new PageHeaderFooterType this[int index] {
			get {
				return ((PageHeaderFooterType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of bool values.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class AllowBlankCollection : System.Collections.ArrayList {
		
		public bool Add(bool obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends false and returns it.
		/// </summary>
		public bool Add() {
			return this.Add(false);
		}
		public void Insert(int index, bool obj) {
			base.Insert(index, obj);
		}
		public void Remove(bool obj) {
			base.Remove(obj);
		}
		public new bool this[int index] {
			get {
				return ((bool)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of DataRowGroupingsType items.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class DataRowGroupingsTypeCollection : System.Collections.ArrayList {
		
		public DataRowGroupingsType Add(DataRowGroupingsType obj) {
			base.Add(obj);
			return obj;
		}
		/// <summary>
		/// Appends a new default DataRowGroupingsType and returns it.
		/// </summary>
		public DataRowGroupingsType Add() {
			return this.Add(new DataRowGroupingsType());
		}
		public void Insert(int index, DataRowGroupingsType obj) {
			base.Insert(index, obj);
		}
		public void Remove(DataRowGroupingsType obj) {
			base.Remove(obj);
		}
		public new DataRowGroupingsType this[int index] {
			get {
				return ((DataRowGroupingsType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
	/// <summary>
	/// List of strings.
	/// </summary>
	[System.SerializableAttribute()]
	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
	public class BottomCollection : System.Collections.ArrayList {
		
		public string Add(string obj) {
			base.Add(obj);
			return obj;
		}
		public void Insert(int index, string obj) {
			base.Insert(index, obj);
		}
		public void Remove(string obj) {
			base.Remove(obj);
		}
		/// <summary>
		/// As with the other typed indexers, code that reaches the list through an ArrayList
		/// reference gets the untyped indexer and sees object values.
		/// </summary>
		public new string this[int index] {
			get {
				return ((string)(base[index]));
			}
			set {
				base[index] = value;
			}
		}
	}
}
