/*
 * Provides strongly typed list wrappers over ArrayList, one per element type, all with the same
 * shape. Add stores its argument and returns it rather than an index. Many have a parameterless
 * Add that stores a default (a newly constructed element, 0, false or a fixed named value) and
 * returns it. Insert and Remove forward to ArrayList, and a new indexer casts each stored object
 * back to the element type. Storage stays untyped, so items placed through ArrayList members such
 * as Add(object) or the base indexer are not checked until the typed indexer casts them.
 */
namespace Rdl
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    /// <summary>
    /// EditorBrowsableState.Advanced marks the type as advanced, so editors that honour it can hide
    /// it from member lists. Serializable lets the list contents be serialized with it when the
    /// stored elements are serializable.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ReportItemsTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Overloads ArrayList.Add(object) rather than replacing it. An argument whose static type
        /// is ReportItemsType binds here and gets itself back, while any other object binds to the
        /// base and returns the new index.
        /// </summary>
        public ReportItemsType Add(ReportItemsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Creates an element with ReportItemsType's parameterless constructor, appends it and
        /// returns it, so callers can fill in the stored entry in place when ReportItemsType is a
        /// class.
        /// </summary>
        public ReportItemsType Add() {
            return this.Add(new ReportItemsType());
        }
        
        public void Insert(int index, ReportItemsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(ReportItemsType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// The getter's cast throws InvalidCastException if the slot holds another type. Both
        /// accessors throw ArgumentOutOfRangeException for an index outside 0..Count-1, so the
        /// setter cannot grow the list.
        /// </summary>
        public new ReportItemsType this[int index] {
            get {
                return ((ReportItemsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// String list with no parameterless Add. A null string can be stored and reads back as null.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class HyperlinkCollection : System.Collections.ArrayList {
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// ArrayList.Remove compares with Equals, so it removes only the first string equal in
        /// value and does nothing if none matches.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DefaultValueTypeCollection : System.Collections.ArrayList {
        public DefaultValueType Add(DefaultValueType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Forwards to the typed Add, so the new DefaultValueType is appended at the end and
        /// returned.
        /// </summary>
        public DefaultValueType Add() {
            return this.Add(new DefaultValueType());
        }
        
        /// <summary>
        /// Index may range from 0 to Count inclusive; Count appends, and anything else throws
        /// ArgumentOutOfRangeException. For example, with 2 items Insert(2, x) puts x last, while
        /// Insert(3, x) throws.
        /// </summary>
        public void Insert(int index, DefaultValueType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(DefaultValueType obj) {
            base.Remove(obj);
        }
        
        public new DefaultValueType this[int index] {
            get {
                return ((DefaultValueType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class LabelCollection : System.Collections.ArrayList {
        /// <summary>
        /// Returns the string passed in, not its position. Use Count - 1 after the call to get the
        /// index where it landed.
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
        
        /// <summary>
        /// The new modifier hides ArrayList's object indexer only for references typed as
        /// LabelCollection. Through an ArrayList or IList reference, the untyped indexer runs
        /// instead.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataColumnGroupingsTypeCollection : System.Collections.ArrayList {
        public DataColumnGroupingsType Add(DataColumnGroupingsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a DataColumnGroupingsType made by its parameterless constructor and returns it.
        /// </summary>
        public DataColumnGroupingsType Add() {
            return this.Add(new DataColumnGroupingsType());
        }
        
        public void Insert(int index, DataColumnGroupingsType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes only the first element that Equals obj. A missing element is ignored rather than
        /// reported.
        /// </summary>
        public void Remove(DataColumnGroupingsType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Reading a slot that was filled through the base indexer with another type throws at the
        /// cast.
        /// </summary>
        public new DataColumnGroupingsType this[int index] {
            get {
                return ((DataColumnGroupingsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// Holds ints boxed inside the ArrayList. Each typed Add, Insert, Remove and setter boxes its
    /// argument, and the getter unboxes.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ZIndexCollection : System.Collections.ArrayList {
        public int Add(int obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// The default element is 0. The returned value is a copy, so changing it does not touch
        /// the stored entry.
        /// </summary>
        public int Add() {
            return this.Add(0);
        }
        
        /// <summary>
        /// Both parameters are int: the first is the position and the second is the value, so
        /// Insert(0, 5) places 5 at the front.
        /// </summary>
        public void Insert(int index, int obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(int obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Unboxing needs a boxed int. A null or a different boxed type placed through ArrayList
        /// members makes the getter throw NullReferenceException or InvalidCastException.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class HideDuplicatesCollection : System.Collections.ArrayList {
        /// <summary>
        /// Duplicates are allowed, because ArrayList.Add never checks for an existing equal string.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removing a string that occurs twice drops only the earlier copy; for example, [a, b, a]
        /// becomes [b, a].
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
    /// Follows the same string-list pattern as the other string collections here: Add returns its
    /// argument, Insert and Remove forward, and the indexer casts back to string.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class TextAlignCollection : System.Collections.ArrayList {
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
        /// The cast to string yields null for a null slot and throws for a non-string object stored
        /// through the base class.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataPointsTypeCollection : System.Collections.ArrayList {
        public DataPointsType Add(DataPointsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a DataPointsType made by its parameterless constructor and returns that value.
        /// </summary>
        public DataPointsType Add() {
            return this.Add(new DataPointsType());
        }
        
        public void Insert(int index, DataPointsType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes the first element that Equals obj and shifts later elements down one index.
        /// </summary>
        public void Remove(DataPointsType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// The setter replaces an existing slot only. It does not look at the old value and leaves
        /// Count unchanged.
        /// </summary>
        public new DataPointsType this[int index] {
            get {
                return ((DataPointsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PositionCollection : System.Collections.ArrayList {
        public Position Add(Position obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores Position.Before as the default entry and returns it.
        /// </summary>
        public Position Add() {
            return this.Add(Position.Before);
        }
        
        public void Insert(int index, Position obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Binds here only for Position arguments. Other values go to ArrayList.Remove(object),
        /// which compares by Equals and can remove a matching entry of another type.
        /// </summary>
        public void Remove(Position obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// The getter's cast back to Position throws if a slot received a value of another type
        /// through the base ArrayList members.
        /// </summary>
        public new Position this[int index] {
            get {
                return ((Position)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// Holds CodeModulesType entries, unlike CodeModuleCollection below, which keeps plain strings.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CodeModulesTypeCollection : System.Collections.ArrayList {
        public CodeModulesType Add(CodeModulesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Constructs, appends and returns a new CodeModulesType, giving callers the added entry in
        /// one call.
        /// </summary>
        public CodeModulesType Add() {
            return this.Add(new CodeModulesType());
        }
        
        /// <summary>
        /// Shifts the element at index and every element after it up by one.
        /// </summary>
        public void Insert(int index, CodeModulesType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(CodeModulesType obj) {
            base.Remove(obj);
        }
        
        public new CodeModulesType this[int index] {
            get {
                return ((CodeModulesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class LayoutDirectionCollection : System.Collections.ArrayList {
        public LayoutDirection Add(LayoutDirection obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores LayoutDirection.LTR as the default entry and returns it, so an add with no
        /// argument yields that value.
        /// </summary>
        public LayoutDirection Add() {
            return this.Add(LayoutDirection.LTR);
        }
        
        public void Insert(int index, LayoutDirection obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(LayoutDirection obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Casts back to LayoutDirection on read. An index outside 0..Count-1 throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public new LayoutDirection this[int index] {
            get {
                return ((LayoutDirection)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MatrixRowsTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// This typed overload is chosen for MatrixRowsType arguments. It returns the argument, so
        /// the call can be used directly as an expression.
        /// </summary>
        public MatrixRowsType Add(MatrixRowsType obj) {
            base.Add(obj);
            return obj;
        }
        
        public MatrixRowsType Add() {
            return this.Add(new MatrixRowsType());
        }
        
        /// <summary>
        /// An index equal to Count is valid and appends, while Count + 1 throws.
        /// </summary>
        public void Insert(int index, MatrixRowsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(MatrixRowsType obj) {
            base.Remove(obj);
        }
        
        public new MatrixRowsType this[int index] {
            get {
                return ((MatrixRowsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ChartSeriesTypeCollection : System.Collections.ArrayList {
        public ChartSeriesType Add(ChartSeriesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Each call appends a new ChartSeriesType, so two calls give two separate entries at Count
        /// - 2 and Count - 1.
        /// </summary>
        public ChartSeriesType Add() {
            return this.Add(new ChartSeriesType());
        }
        
        public void Insert(int index, ChartSeriesType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(ChartSeriesType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Gives typed access by position only. Any lookup by content goes through inherited
        /// untyped members such as IndexOf.
        /// </summary>
        public new ChartSeriesType this[int index] {
            get {
                return ((ChartSeriesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PlotTypeCollection : System.Collections.ArrayList {
        public PlotType Add(PlotType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores PlotType.Auto as the default entry and returns it.
        /// </summary>
        public PlotType Add() {
            return this.Add(PlotType.Auto);
        }
        
        public void Insert(int index, PlotType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes the first entry equal to obj and ignores the call when none matches, so Count
        /// may stay unchanged.
        /// </summary>
        public void Remove(PlotType obj) {
            base.Remove(obj);
        }
        
        public new PlotType this[int index] {
            get {
                return ((PlotType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// Entries are kept as raw strings, and nothing here parses or validates them.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class RightMarginCollection : System.Collections.ArrayList {
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Accepts any string, including an empty one, at positions 0..Count.
        /// </summary>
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class EmbeddedImagesTypeCollection : System.Collections.ArrayList {
        public EmbeddedImagesType Add(EmbeddedImagesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a fresh EmbeddedImagesType and returns it.
        /// </summary>
        public EmbeddedImagesType Add() {
            return this.Add(new EmbeddedImagesType());
        }
        
        public void Insert(int index, EmbeddedImagesType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removal compares the stored entries with Equals, so it depends on how EmbeddedImagesType
        /// defines equality.
        /// </summary>
        public void Remove(EmbeddedImagesType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0..Count-1, and
        /// InvalidCastException if the slot holds something other than EmbeddedImagesType.
        /// </summary>
        public new EmbeddedImagesType this[int index] {
            get {
                return ((EmbeddedImagesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class LeftCollection : System.Collections.ArrayList {
        /// <summary>
        /// Appends the string and returns it, dropping the index that the base Add reports.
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
        
        /// <summary>
        /// The new modifier hides the inherited object indexer only for references typed as
        /// LeftCollection.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class StaticColumnsTypeCollection : System.Collections.ArrayList {
        public StaticColumnsType Add(StaticColumnsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Adds a default-constructed StaticColumnsType at the end and returns it.
        /// </summary>
        public StaticColumnsType Add() {
            return this.Add(new StaticColumnsType());
        }
        
        /// <summary>
        /// Inserting at 0 moves every existing entry one place later; for example, [a, b] with
        /// Insert(0, c) becomes [c, a, b].
        /// </summary>
        public void Insert(int index, StaticColumnsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(StaticColumnsType obj) {
            base.Remove(obj);
        }
        
        public new StaticColumnsType this[int index] {
            get {
                return ((StaticColumnsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MatrixCellsTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Typed Add for MatrixCellsType. An argument whose static type is object would bind to
        /// ArrayList.Add and return an int index instead.
        /// </summary>
        public MatrixCellsType Add(MatrixCellsType obj) {
            base.Add(obj);
            return obj;
        }
        
        public MatrixCellsType Add() {
            return this.Add(new MatrixCellsType());
        }
        
        public void Insert(int index, MatrixCellsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(MatrixCellsType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Casts the stored object back to MatrixCellsType on every read.
        /// </summary>
        public new MatrixCellsType this[int index] {
            get {
                return ((MatrixCellsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ToolTipCollection : System.Collections.ArrayList {
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Puts the string at the given position; Count is a valid position and appends.
        /// </summary>
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// ArrayList.Remove matches strings by value, not by reference, so an equal string built
        /// elsewhere still removes the entry.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class NullableCollection : System.Collections.ArrayList {
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores false as the default entry. The bool returned is a copy of what was stored.
        /// </summary>
        public bool Add() {
            return this.Add(false);
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Remove(true) drops only the first true entry; for example, [true, false, true] becomes
        /// [false, true].
        /// </summary>
        public void Remove(bool obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// The getter unboxes, so a null or non-bool entry placed through the base class makes it
        /// throw.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CustomDataTypeCollection : System.Collections.ArrayList {
        public CustomDataType Add(CustomDataType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Creates a CustomDataType with its parameterless constructor, appends it and returns it.
        /// </summary>
        public CustomDataType Add() {
            return this.Add(new CustomDataType());
        }
        
        public void Insert(int index, CustomDataType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(CustomDataType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Typed view by position index. Both read and write need 0 &lt;= index &lt; Count.
        /// </summary>
        public new CustomDataType this[int index] {
            get {
                return ((CustomDataType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MatrixTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Returns its argument after appending it, so the added MatrixType can be used in the same
        /// expression.
        /// </summary>
        public MatrixType Add(MatrixType obj) {
            base.Add(obj);
            return obj;
        }
        
        public MatrixType Add() {
            return this.Add(new MatrixType());
        }
        
        /// <summary>
        /// Puts obj at index and shifts later entries up. An index beyond Count throws.
        /// </summary>
        public void Insert(int index, MatrixType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(MatrixType obj) {
            base.Remove(obj);
        }
        
        public new MatrixType this[int index] {
            get {
                return ((MatrixType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class FilterValuesTypeCollection : System.Collections.ArrayList {
        public FilterValuesType Add(FilterValuesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a newly constructed FilterValuesType and returns it. Each call adds one more
        /// entry.
        /// </summary>
        public FilterValuesType Add() {
            return this.Add(new FilterValuesType());
        }
        
        public void Insert(int index, FilterValuesType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Silently ignores an obj that is not in the list.
        /// </summary>
        public void Remove(FilterValuesType obj) {
            base.Remove(obj);
        }
        
        public new FilterValuesType this[int index] {
            get {
                return ((FilterValuesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class TableRowsTypeCollection : System.Collections.ArrayList {
        public TableRowsType Add(TableRowsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends and returns a default TableRowsType, so Count grows by one on each call.
        /// </summary>
        public TableRowsType Add() {
            return this.Add(new TableRowsType());
        }
        
        public void Insert(int index, TableRowsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(TableRowsType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// The setter overwrites in place at an existing index. Use Add or Insert to grow the list.
        /// </summary>
        public new TableRowsType this[int index] {
            get {
                return ((TableRowsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// Bool list with the same boxing behaviour as NullableCollection: values are boxed on the way
    /// in and unboxed by the typed getter.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class IntegratedSecurityCollection : System.Collections.ArrayList {
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores false as the default entry, then returns it.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DrawingStyleCollection : System.Collections.ArrayList {
        public DrawingStyle Add(DrawingStyle obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Stores DrawingStyle.Cube as the default entry, then returns it.
        /// </summary>
        public DrawingStyle Add() {
            return this.Add(DrawingStyle.Cube);
        }
        
        public void Insert(int index, DrawingStyle obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(DrawingStyle obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Casts back to DrawingStyle, so a slot filled with another type through ArrayList members
        /// throws on read.
        /// </summary>
        public new DrawingStyle this[int index] {
            get {
                return ((DrawingStyle)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataElementNameCollection : System.Collections.ArrayList {
        /// <summary>
        /// Adds a string at the end. Repeated or empty strings are accepted as they are.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes only the first equal string.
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
    /// Entries are stored as given, with no parsing or checking of their content.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class FormatCollection : System.Collections.ArrayList {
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
        /// Typed read and write over the ArrayList slot; the index must be in 0..Count-1.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class SortByTypeCollection : System.Collections.ArrayList {
        public SortByType Add(SortByType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Adds a new SortByType made by its parameterless constructor and returns it. The order of
        /// calls becomes the order of entries.
        /// </summary>
        public SortByType Add() {
            return this.Add(new SortByType());
        }
        
        /// <summary>
        /// Accepts an index from 0 to Count inclusive; Count appends.
        /// </summary>
        public void Insert(int index, SortByType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(SortByType obj) {
            base.Remove(obj);
        }
        
        public new SortByType this[int index] {
            get {
                return ((SortByType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class RowGroupingTypeCollection : System.Collections.ArrayList {
        public RowGroupingType Add(RowGroupingType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a default RowGroupingType and returns it.
        /// </summary>
        public RowGroupingType Add() {
            return this.Add(new RowGroupingType());
        }
        
        public void Insert(int index, RowGroupingType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes the first entry that Equals obj. Later entries shift down, so their indices drop
        /// by one.
        /// </summary>
        public void Remove(RowGroupingType obj) {
            base.Remove(obj);
        }
        
        public new RowGroupingType this[int index] {
            get {
                return ((RowGroupingType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class SubtotalTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Typed Add for SubtotalType: stores obj at the end and returns obj, not the index.
        /// </summary>
        public SubtotalType Add(SubtotalType obj) {
            base.Add(obj);
            return obj;
        }
        
        public SubtotalType Add() {
            return this.Add(new SubtotalType());
        }
        
        public void Insert(int index, SubtotalType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(SubtotalType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Reading casts to SubtotalType. Writing stores the value with no type check beyond the
        /// parameter type.
        /// </summary>
        public new SubtotalType this[int index] {
            get {
                return ((SubtotalType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataValuesTypeCollection : System.Collections.ArrayList {
        public DataValuesType Add(DataValuesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new DataValuesType and returns it.
        /// </summary>
        public DataValuesType Add() {
            return this.Add(new DataValuesType());
        }
        
        /// <summary>
        /// Shifts the entries at index and after up by one before storing obj.
        /// </summary>
        public void Insert(int index, DataValuesType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(DataValuesType obj) {
            base.Remove(obj);
        }
        
        public new DataValuesType this[int index] {
            get {
                return ((DataValuesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
    
    /// <summary>
    /// Entries are raw strings, and no colour format is parsed or checked here.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ColorCollection : System.Collections.ArrayList {
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes the first string equal in value and does nothing when it is absent.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CodeModuleCollection : System.Collections.ArrayList {
        /// <summary>
        /// Appends the string and returns it; for example, Add("x") yields "x" and Count grows by
        /// one.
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
        
        /// <summary>
        /// Casts to string on read and throws ArgumentOutOfRangeException for an index outside
        /// 0..Count-1.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PageHeightCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores the text as given; no unit or number parsing happens in this class.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes only the first equal string.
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
    
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ColumnsCollection : System.Collections.ArrayList {
        public int Add(int obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// The default entry is 0; for example, on an empty list Add() then Add(3) leaves [0, 3].
        /// </summary>
        public int Add() {
            return this.Add(0);
        }
        
        public void Insert(int index, int obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Remove(3) boxes 3 and removes the first entry whose boxed int equals it. A boxed long 3
        /// would not match.
        /// </summary>
        public void Remove(int obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Unboxes to int: a null slot throws NullReferenceException and a non-int one throws
        /// InvalidCastException.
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

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MarkerTypeCollection : System.Collections.ArrayList {

        public MarkerType Add(MarkerType obj) {
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Constructs a MarkerType with its parameterless constructor, appends it and returns it.
        /// </summary>
        public MarkerType Add() {
            return this.Add(new MarkerType());
        }

        public void Insert(int index, MarkerType obj) {
            base.Insert(index, obj);
        }

        public void Remove(MarkerType obj) {
            base.Remove(obj);
        }

        /// <summary>
        /// Casts back to MarkerType on each read. ArrayList throws ArgumentOutOfRangeException for
        /// an index outside 0..Count-1.
        /// </summary>
        public new MarkerType this[int index] {
            get {
                return ((MarkerType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

}
