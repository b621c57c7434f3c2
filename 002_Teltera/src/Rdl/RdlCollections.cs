/*
 * Wraps System.Collections.ArrayList in one subclass per element type, so callers can add, insert,
 * remove and index items as that type instead of as object. Each class adds no fields and keeps
 * its items in the inherited ArrayList storage, so Count, Clear, enumeration and the other base
 * members work on the same list. Add(T) passes the item to the base and returns that item, not the
 * index ArrayList.Add gives back, so the call can be assigned or chained. Where a parameterless
 * Add exists, it builds a default item (a newly constructed object, false, 0 or a named member of
 * the element type) and sends it through Add(T). The typed indexer casts every read, so an item of
 * another type stored through the untyped base members fails only when it is read.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Win32;
using System.Resources;
namespace Rdl
{
    /// <summary>
    /// Typed list of VisibilityType items. [Serializable] lets runtime serialization write the
    /// list, and that also needs every stored item to be serializable. Only the members below are
    /// typed, so the inherited ArrayList.Add(object) and the IList members can still store other
    /// objects.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class VisibilityTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Appends obj at index Count and returns obj itself rather than the index; a null obj is
        /// stored as a null entry.
        /// </summary>
        public VisibilityType Add(VisibilityType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Builds a VisibilityType with its parameterless constructor, appends it through
        /// Add(VisibilityType) and returns the value that was stored.
        /// </summary>
        public VisibilityType Add()
        {
            return Add(new VisibilityType());
        }
        /// <summary>
        /// Valid indices run from 0 to Count inclusive. Index == Count appends, and any other index
        /// outside that range makes ArrayList throw ArgumentOutOfRangeException, leaving the list
        /// unchanged.
        /// </summary>
        public void Insert(int index, VisibilityType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Removes only the first item that Equals obj and shifts later items down one slot; if
        /// nothing matches, the list is unchanged and nothing is thrown. Declared new, it hides
        /// ArrayList.Remove instead of overriding it, so a call through an ArrayList or IList
        /// reference runs the base method, which removes the same item.
        /// </summary>
        public new void Remove(VisibilityType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Reads cast the stored object back to VisibilityType. An index below 0, or at or above
        /// Count, throws ArgumentOutOfRangeException; on a three-item list, index 3 already throws.
        /// </summary>
        new public VisibilityType this[int index]
        {
            get { return (VisibilityType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Holds CategoryGroupingsType items. The list keeps insertion order, changed only by Insert,
    /// Remove and the inherited base members.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CategoryGroupingsTypeCollection : System.Collections.ArrayList
    {
        public CategoryGroupingsType Add(CategoryGroupingsType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Each call constructs and appends a separate CategoryGroupingsType, so two calls add two
        /// items and Count grows by two.
        /// </summary>
        public CategoryGroupingsType Add()
        {
            return Add(new CategoryGroupingsType());
        }
        public void Insert(int index, CategoryGroupingsType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Items are found through Equals, so the outcome depends on how CategoryGroupingsType
        /// defines equality; the search starts at index 0 and stops at the first match.
        /// </summary>
        public new void Remove(CategoryGroupingsType obj)
        {
            base.Remove(obj);
        }
        new public CategoryGroupingsType this[int index]
        {
            get { return (CategoryGroupingsType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of DataRowsType entries. Duplicates are allowed: adding an equal item twice fills two
    /// slots.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataRowsTypeCollection : System.Collections.ArrayList
    {
        public DataRowsType Add(DataRowsType obj)
        {
            base.Add(obj);
            return obj;
        }
        public DataRowsType Add()
        {
            return Add(new DataRowsType());
        }
        public void Insert(int index, DataRowsType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// If equal items sit at indices 0 and 2, one call removes index 0 and the other item moves
        /// to index 1.
        /// </summary>
        public new void Remove(DataRowsType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Setting replaces the item at that slot without changing Count. The setter accepts null,
        /// and a later read then returns null.
        /// </summary>
        new public DataRowsType this[int index]
        {
            get { return (DataRowsType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Holds strings. It has no parameterless Add, unlike the collections of objects, flags and
    /// numbers, so items are added only as given strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class PaddingBottomCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Stores the string as given, null or empty included, and returns it.
        /// </summary>
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Strings compare by content, ordinal and case-sensitive, so Remove("2pt") removes the
        /// first item with exactly those characters even when it is a different string instance.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// A null entry reads back as null, because casting null to string does not throw.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of MinorGridLinesType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MinorGridLinesTypeCollection : System.Collections.ArrayList
    {
        public MinorGridLinesType Add(MinorGridLinesType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a newly constructed MinorGridLinesType and returns it.
        /// </summary>
        public MinorGridLinesType Add()
        {
            return Add(new MinorGridLinesType());
        }
        /// <summary>
        /// Inserting at 0 into [a, b] gives [obj, a, b]; every item already in the list moves up
        /// one index.
        /// </summary>
        public void Insert(int index, MinorGridLinesType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(MinorGridLinesType obj)
        {
            base.Remove(obj);
        }
        new public MinorGridLinesType this[int index]
        {
            get { return (MinorGridLinesType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of strings; the typed members add only a cast to string over the ArrayList
    /// storage.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DescriptionCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Only the first match is removed: on ["x", "y", "x"], Remove("x") leaves ["y", "x"].
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Assigning through the indexer needs an existing slot. Index Count is rejected here,
        /// although Insert accepts it.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of CustomPropertyType items in insertion order.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CustomPropertyTypeCollection : System.Collections.ArrayList
    {
        public CustomPropertyType Add(CustomPropertyType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Returns the stored default CustomPropertyType, so the caller gets the item that now sits
        /// at index Count - 1.
        /// </summary>
        public CustomPropertyType Add()
        {
            return Add(new CustomPropertyType());
        }
        public void Insert(int index, CustomPropertyType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(CustomPropertyType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// The getter casts on each read. If something other than a CustomPropertyType was stored
        /// through ArrayList.Add(object), InvalidCastException comes here, not when it was stored.
        /// </summary>
        new public CustomPropertyType this[int index]
        {
            get { return (CustomPropertyType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of DynamicCategoriesType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DynamicCategoriesTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// ArrayList enlarges its storage when it is full, so Add sets no limit of its own on the
        /// item count.
        /// </summary>
        public DynamicCategoriesType Add(DynamicCategoriesType obj)
        {
            base.Add(obj);
            return obj;
        }
        public DynamicCategoriesType Add()
        {
            return Add(new DynamicCategoriesType());
        }
        public void Insert(int index, DynamicCategoriesType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Removing an item that is absent does nothing. On a one-item list, two calls with that
        /// item empty the list on the first call and leave it empty on the second.
        /// </summary>
        public new void Remove(DynamicCategoriesType obj)
        {
            base.Remove(obj);
        }
        new public DynamicCategoriesType this[int index]
        {
            get { return (DynamicCategoriesType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Strings kept in list order. Nothing is parsed here, so any text is accepted.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MinorIntervalCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// On an empty list only index 0 is accepted.
        /// </summary>
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// On a two-item list the valid indices are 0 and 1.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of ValueAxisType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ValueAxisTypeCollection : System.Collections.ArrayList
    {
        public ValueAxisType Add(ValueAxisType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Each call appends a freshly constructed ValueAxisType; it never hands back an item that
        /// was already in the list.
        /// </summary>
        public ValueAxisType Add()
        {
            return Add(new ValueAxisType());
        }
        public void Insert(int index, ValueAxisType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(ValueAxisType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Index 0 holds the first item added, unless Insert or the setter has since put another
        /// item there.
        /// </summary>
        new public ValueAxisType this[int index]
        {
            get { return (ValueAxisType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of CellDataElementOutput values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CellDataElementOutputCollection : System.Collections.ArrayList
    {
        public CellDataElementOutput Add(CellDataElementOutput obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The default item is CellDataElementOutput.Output; it is appended and returned.
        /// </summary>
        public CellDataElementOutput Add()
        {
            return Add(CellDataElementOutput.Output);
        }
        public void Insert(int index, CellDataElementOutput obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// With Output at indices 0 and 2, Remove(Output) removes index 0, and the remaining Output
        /// moves to index 1.
        /// </summary>
        public new void Remove(CellDataElementOutput obj)
        {
            base.Remove(obj);
        }
        new public CellDataElementOutput this[int index]
        {
            get { return (CellDataElementOutput)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of bool flags. Each value is boxed into the ArrayList when stored and unboxed when
    /// read.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class HiddenCollection : System.Collections.ArrayList
    {
        public bool Add(bool obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends false and returns false. The return value is the stored value, not a position,
        /// so it cannot tell the caller where the item went.
        /// </summary>
        public bool Add()
        {
            return Add(false);
        }
        public void Insert(int index, bool obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Booleans compare by value: on [true, false, false], Remove(false) leaves [true, false].
        /// </summary>
        public new void Remove(bool obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Unboxing needs a stored bool. A null entry throws NullReferenceException, and an entry
        /// of another type stored through the base members throws InvalidCastException.
        /// </summary>
        new public bool this[int index]
        {
            get { return (bool)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of FieldsType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class FieldsTypeCollection : System.Collections.ArrayList
    {
        public FieldsType Add(FieldsType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Builds a default FieldsType, appends it and returns it.
        /// </summary>
        public FieldsType Add()
        {
            return Add(new FieldsType());
        }
        /// <summary>
        /// An index of -1, or one greater than Count, throws ArgumentOutOfRangeException before
        /// anything moves.
        /// </summary>
        public void Insert(int index, FieldsType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(FieldsType obj)
        {
            base.Remove(obj);
        }
        new public FieldsType this[int index]
        {
            get { return (FieldsType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of TextboxType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TextboxTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// After the call, Count is one higher and obj is at index Count - 1.
        /// </summary>
        public TextboxType Add(TextboxType obj)
        {
            base.Add(obj);
            return obj;
        }
        public TextboxType Add()
        {
            return Add(new TextboxType());
        }
        public void Insert(int index, TextboxType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Matching calls Equals on obj, so the behavior follows TextboxType's own definition of
        /// equality.
        /// </summary>
        public new void Remove(TextboxType obj)
        {
            base.Remove(obj);
        }
        new public TextboxType this[int index]
        {
            get { return (TextboxType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of SubreportType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class SubreportTypeCollection : System.Collections.ArrayList
    {
        public SubreportType Add(SubreportType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The new SubreportType is already in the list when it is returned, and it stays there
        /// whether or not the caller uses it.
        /// </summary>
        public SubreportType Add()
        {
            return Add(new SubreportType());
        }
        public void Insert(int index, SubreportType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(SubreportType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Writing to index i puts the value into that slot only; the other slots and Count stay as
        /// they were.
        /// </summary>
        new public SubreportType this[int index]
        {
            get { return (SubreportType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Strings kept verbatim: no trimming or case change happens on the way in or out.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class BackgroundColorCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Matching is case-sensitive, so Remove("Red") leaves an item "red" in place.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class FontStyleCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Add(null) is accepted; it adds a null entry that later reads back as null.
        /// </summary>
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Inserting at Count has the same effect as Add but returns nothing.
        /// </summary>
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of TableType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TableTypeCollection : System.Collections.ArrayList
    {
        public TableType Add(TableType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a default-constructed TableType and returns it.
        /// </summary>
        public TableType Add()
        {
            return Add(new TableType());
        }
        public void Insert(int index, TableType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(TableType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// When items were only appended, index Count - 1 reads the one added most recently.
        /// </summary>
        new public TableType this[int index]
        {
            get { return (TableType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of CategoryGroupingType items, which is a different element type from
    /// CategoryGroupingsTypeCollection above.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class CategoryGroupingTypeCollection : System.Collections.ArrayList
    {
        public CategoryGroupingType Add(CategoryGroupingType obj)
        {
            base.Add(obj);
            return obj;
        }
        public CategoryGroupingType Add()
        {
            return Add(new CategoryGroupingType());
        }
        /// <summary>
        /// On [a, b, c], Insert(1, x) gives [a, x, b, c].
        /// </summary>
        public void Insert(int index, CategoryGroupingType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(CategoryGroupingType obj)
        {
            base.Remove(obj);
        }
        new public CategoryGroupingType this[int index]
        {
            get { return (CategoryGroupingType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Strings stored exactly as given; no decoding or conversion is done here.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ImageDataCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// The read casts to string, so a non-string stored through ArrayList.Add(object) throws
        /// InvalidCastException here.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of ReportParameterType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ReportParameterTypeCollection : System.Collections.ArrayList
    {
        public ReportParameterType Add(ReportParameterType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a newly constructed ReportParameterType and returns it.
        /// </summary>
        public ReportParameterType Add()
        {
            return Add(new ReportParameterType());
        }
        public void Insert(int index, ReportParameterType obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Passing null removes the first null entry if there is one, and otherwise does nothing.
        /// </summary>
        public new void Remove(ReportParameterType obj)
        {
            base.Remove(obj);
        }
        new public ReportParameterType this[int index]
        {
            get { return (ReportParameterType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class RightCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// The search runs from index 0 upward, so its cost grows with Count.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Strings kept in insertion order.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class UnicodeBiDiCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// A slot can be set to null, and reading it back gives null.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings. Duplicates are kept, so the same text can sit in several slots.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class AuthorCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Returns the string that was passed in.
        /// </summary>
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of bool values, boxed in the base storage.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ScalarCollection : System.Collections.ArrayList
    {
        public bool Add(bool obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends false and returns false.
        /// </summary>
        public bool Add()
        {
            return Add(false);
        }
        public void Insert(int index, bool obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(bool obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// The setter boxes the new bool into the slot; reading index 0 of [true] returns true.
        /// </summary>
        new public bool this[int index]
        {
            get { return (bool)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of DataSourcesType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataSourcesTypeCollection : System.Collections.ArrayList
    {
        public DataSourcesType Add(DataSourcesType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a default DataSourcesType at the end and returns it.
        /// </summary>
        public DataSourcesType Add()
        {
            return Add(new DataSourcesType());
        }
        public void Insert(int index, DataSourcesType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(DataSourcesType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Reads and writes outside 0 to Count - 1 throw ArgumentOutOfRangeException from
        /// ArrayList.
        /// </summary>
        new public DataSourcesType this[int index]
        {
            get { return (DataSourcesType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of int values, boxed when stored.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DepthRatioCollection : System.Collections.ArrayList
    {
        public int Add(int obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The default item is 0. Like Add(int), it returns the value, so Add() returns 0 whatever
        /// the list size.
        /// </summary>
        public int Add()
        {
            return Add(0);
        }
        public void Insert(int index, int obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Integers compare by value: on [5, 0, 5], Remove(5) leaves [0, 5].
        /// </summary>
        public new void Remove(int obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Unboxing needs exactly an int. A long stored through the base members throws
        /// InvalidCastException here, even when its value would fit.
        /// </summary>
        new public int this[int index]
        {
            get { return (int)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of ParameterValuesType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ParameterValuesTypeCollection : System.Collections.ArrayList
    {
        public ParameterValuesType Add(ParameterValuesType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a newly constructed ParameterValuesType and returns it.
        /// </summary>
        public ParameterValuesType Add()
        {
            return Add(new ParameterValuesType());
        }
        public void Insert(int index, ParameterValuesType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(ParameterValuesType obj)
        {
            base.Remove(obj);
        }
        new public ParameterValuesType this[int index]
        {
            get { return (ParameterValuesType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings, stored and returned unchanged.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ConnectStringCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Strings are immutable, so the string returned here cannot be used to change the stored
        /// entry; only the setter replaces it.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of EmbeddedImageType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class EmbeddedImageTypeCollection : System.Collections.ArrayList
    {
        public EmbeddedImageType Add(EmbeddedImageType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a default EmbeddedImageType and returns it.
        /// </summary>
        public EmbeddedImageType Add()
        {
            return Add(new EmbeddedImageType());
        }
        public void Insert(int index, EmbeddedImageType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(EmbeddedImageType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// An empty list has no valid index, so any read throws ArgumentOutOfRangeException.
        /// </summary>
        new public EmbeddedImageType this[int index]
        {
            get { return (EmbeddedImageType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataSourceReferenceCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Later entries shift down: on ["a", "b"], Remove("a") moves "b" to index 0.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of int values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class HeightRatioCollection : System.Collections.ArrayList
    {
        public int Add(int obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends 0 and returns 0.
        /// </summary>
        public int Add()
        {
            return Add(0);
        }
        public void Insert(int index, int obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// On [1, 2], Remove(7) finds no match and leaves the list as it was.
        /// </summary>
        public new void Remove(int obj)
        {
            base.Remove(obj);
        }
        new public int this[int index]
        {
            get { return (int)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Ordered list of QueryParameterType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class QueryParameterTypeCollection : System.Collections.ArrayList
    {
        public QueryParameterType Add(QueryParameterType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a default-constructed QueryParameterType and returns it.
        /// </summary>
        public QueryParameterType Add()
        {
            return Add(new QueryParameterType());
        }
        public void Insert(int index, QueryParameterType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(QueryParameterType obj)
        {
            base.Remove(obj);
        }
        new public QueryParameterType this[int index]
        {
            get { return (QueryParameterType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of TableCellsType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class TableCellsTypeCollection : System.Collections.ArrayList
    {
        public TableCellsType Add(TableCellsType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Each call adds one new TableCellsType at the end.
        /// </summary>
        public TableCellsType Add()
        {
            return Add(new TableCellsType());
        }
        public void Insert(int index, TableCellsType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(TableCellsType obj)
        {
            base.Remove(obj);
        }
        new public TableCellsType this[int index]
        {
            get { return (TableCellsType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of ValidValuesType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ValidValuesTypeCollection : System.Collections.ArrayList
    {
        public ValidValuesType Add(ValidValuesType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a newly constructed ValidValuesType and returns it.
        /// </summary>
        public ValidValuesType Add()
        {
            return Add(new ValidValuesType());
        }
        public void Insert(int index, ValidValuesType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(ValidValuesType obj)
        {
            base.Remove(obj);
        }
        new public ValidValuesType this[int index]
        {
            get { return (ValidValuesType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of ChartElementOutput values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ChartElementOutputCollection : System.Collections.ArrayList
    {
        public ChartElementOutput Add(ChartElementOutput obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The default item is ChartElementOutput.Output.
        /// </summary>
        public ChartElementOutput Add()
        {
            return Add(ChartElementOutput.Output);
        }
        public void Insert(int index, ChartElementOutput obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(ChartElementOutput obj)
        {
            base.Remove(obj);
        }
        new public ChartElementOutput this[int index]
        {
            get { return (ChartElementOutput)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of bool values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class LogScaleCollection : System.Collections.ArrayList
    {
        public bool Add(bool obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends false; after two calls on an empty list the list is [false, false].
        /// </summary>
        public bool Add()
        {
            return Add(false);
        }
        public void Insert(int index, bool obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// On [true], Remove(false) finds nothing and the list keeps its one item.
        /// </summary>
        public new void Remove(bool obj)
        {
            base.Remove(obj);
        }
        new public bool this[int index]
        {
            get { return (bool)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of bool values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class MarginCollection : System.Collections.ArrayList
    {
        public bool Add(bool obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends false and returns it.
        /// </summary>
        public bool Add()
        {
            return Add(false);
        }
        public void Insert(int index, bool obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(bool obj)
        {
            base.Remove(obj);
        }
        new public bool this[int index]
        {
            get { return (bool)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ValueCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Removes at most one entry per call, the first one equal to obj.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of Rdl.DataType values; the qualified name keeps references to the Rdl.DataType type
    /// explicit.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataTypeCollection : System.Collections.ArrayList
    {
        public Rdl.DataType Add(Rdl.DataType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The default item is Rdl.DataType.Boolean.
        /// </summary>
        public Rdl.DataType Add()
        {
            return Add(Rdl.DataType.Boolean);
        }
        public void Insert(int index, Rdl.DataType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(Rdl.DataType obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// The read casts each stored object to Rdl.DataType.
        /// </summary>
        new public Rdl.DataType this[int index]
        {
            get { return (Rdl.DataType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of DataInstanceElementOutput values.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataInstanceElementOutputCollection : System.Collections.ArrayList
    {
        public DataInstanceElementOutput Add(DataInstanceElementOutput obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// The default item is DataInstanceElementOutput.Output.
        /// </summary>
        public DataInstanceElementOutput Add()
        {
            return Add(DataInstanceElementOutput.Output);
        }
        public void Insert(int index, DataInstanceElementOutput obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(DataInstanceElementOutput obj)
        {
            base.Remove(obj);
        }
        new public DataInstanceElementOutput this[int index]
        {
            get { return (DataInstanceElementOutput)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of ChartType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class ChartTypeCollection : System.Collections.ArrayList
    {
        public ChartType Add(ChartType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a newly constructed ChartType and returns it.
        /// </summary>
        public ChartType Add()
        {
            return Add(new ChartType());
        }
        public void Insert(int index, ChartType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(ChartType obj)
        {
            base.Remove(obj);
        }
        new public ChartType this[int index]
        {
            get { return (ChartType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Typed list of DataPointType items.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataPointTypeCollection : System.Collections.ArrayList
    {
        public DataPointType Add(DataPointType obj)
        {
            base.Add(obj);
            return obj;
        }
        /// <summary>
        /// Appends a default DataPointType and returns it.
        /// </summary>
        public DataPointType Add()
        {
            return Add(new DataPointType());
        }
        public void Insert(int index, DataPointType obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(DataPointType obj)
        {
            base.Remove(obj);
        }
        new public DataPointType this[int index]
        {
            get { return (DataPointType)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class FilterValueCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        /// <summary>
        /// Matching is ordinal and case-sensitive, and only the first match is removed.
        /// </summary>
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// List of strings.
    /// </summary>
    [Serializable()]
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    public class DataCollectionNameCollection : System.Collections.ArrayList
    {
        public string Add(string obj)
        {
            base.Add(obj);
            return obj;
        }
        public void Insert(int index, string obj)
        {
            base.Insert(index, obj);
        }
        public new void Remove(string obj)
        {
            base.Remove(obj);
        }
        /// <summary>
        /// Reads cast to string, and null entries read back as null.
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }
}
