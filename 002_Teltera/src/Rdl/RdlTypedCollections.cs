/*
 * Wraps System.Collections.ArrayList in one subclass per element kind, each adding a typed Add,
 * Insert, Remove and indexer that store into the untyped base list and cast back out on read.
 * Elements are strings, bools, ints, two of the RDL enums, or RDL object types; for the object
 * types, and for the two enums, a parameterless Add appends a default element. The typed members
 * only overload or hide the base members, so anything stored through an ArrayList or IList
 * reference, an object argument or an inherited method such as AddRange skips the typing and shows
 * up later as a cast failure in a typed getter. Every class here is marked Serializable and shown
 * in editor completion only when advanced members are enabled.
 */
namespace Rdl
{
    using System;
    using System.Collections;
    using System.ComponentModel;

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class BackgroundGradientTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Overloads rather than overrides ArrayList.Add(object): a string argument binds here and
        /// gets back the stored string instead of the int index the base returns, so the new item's
        /// index is Count - 1 after the call.
        /// </summary>
        public string Add(string obj) {
            // Null is accepted and stored as an element, and duplicates are kept: adding the same
            // string twice raises Count by 2.
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Valid indexes run from 0 to Count inclusive, and Count itself appends: with Count 3,
        /// Insert(3, s) appends while Insert(4, s) throws ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// ArrayList.Remove deletes only the first element that Equals the argument, and for
        /// strings that test is ordinal and case-sensitive, so removing "Ab" leaves "ab" in place;
        /// a value that is not present is ignored without an exception.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Declared new, so it hides the base indexer instead of overriding it; code that holds
        /// this list as ArrayList or IList still reads object and can write any type into a slot.
        /// </summary>
        public new string this[int index] {
            get {
                // A null element casts to null; an element of another type, stored through the
                // base members, throws InvalidCastException at this point.
                return ((string)(base[index]));
            }
            set {
                // The index must be below Count: Count itself throws here, although Insert accepts
                // it.
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for BodyType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class BodyTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores the reference itself, so the caller and the list share one object and later edits
        /// to it show in the list; the same instance added twice fills two slots.
        /// </summary>
        public BodyType Add(BodyType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public BodyType Add() {
            // The argument's static type is BodyType, so this.Add resolves to the typed overload
            // above and the result is the new element rather than an int index.
            return this.Add(new BodyType());
        }
        
        public void Insert(int index, BodyType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Only the first element that Equals reports as matching is removed; an instance never
        /// added leaves the list unchanged.
        /// </summary>
        public void Remove(BodyType obj) {
            base.Remove(obj);
        }
        
        public new BodyType this[int index] {
            get {
                // The cast accepts a BodyType or a type derived from it and passes a null slot
                // through as null.
                return ((BodyType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for BorderColorStyleWidthType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class BorderColorStyleWidthTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Add(null) binds here rather than to the base Add(object) because this parameter type is
        /// more specific; the null is stored and returned.
        /// </summary>
        public BorderColorStyleWidthType Add(BorderColorStyleWidthType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public BorderColorStyleWidthType Add() {
            // Each call builds a distinct instance, so two calls append two independent elements
            // that are filled in separately.
            return this.Add(new BorderColorStyleWidthType());
        }
        
        /// <summary>
        /// Moves the element at index and every later one up by one position: with [a, b],
        /// Insert(1, c) gives [a, c, b].
        /// </summary>
        public void Insert(int index, BorderColorStyleWidthType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(BorderColorStyleWidthType obj) {
            base.Remove(obj);
        }
        
        public new BorderColorStyleWidthType this[int index] {
            get {
                // Reading is a cast only, with no copy, so changing the returned object changes
                // the stored element.
                return ((BorderColorStyleWidthType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CalendarCollection : System.Collections.ArrayList {
        /// <summary>
        /// Returns its argument unchanged; nothing here trims, validates or removes duplicates.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Remove(null) deletes the first null element, if one was stored.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        public new string this[int index] {
            get {
                // Unlike the bool, int and enum collections, a null slot reads back as null here
                // instead of throwing.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CanShrinkCollection : System.Collections.ArrayList {
        /// <summary>
        /// The bool is boxed into a new object on the way in; the return value is the argument, not
        /// the position it took.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Matches by value, not by position: on [true, false, true], Remove(true) leaves [false,
        /// true].
        /// </summary>
        public void Remove(bool obj) {
            base.Remove(obj);
        }
        
        public new bool this[int index] {
            get {
                // Unboxing needs a boxed bool: a null slot throws NullReferenceException and a box
                // of another type throws InvalidCastException, both reachable only through the
                // base ArrayList members.
                return ((bool)(base[index]));
            }
            set {
                // Writing boxes the value again; the slot at index must already exist.
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CaptionCollection : System.Collections.ArrayList {
        /// <summary>
        /// The empty string is stored like any other value and counts toward Count.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Insert(0, s) puts s first and shifts all existing elements up by one.
        /// </summary>
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Lookup is by int position only; to find a given string, use the inherited IndexOf, which
        /// compares ordinally.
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ClassNameCollection : System.Collections.ArrayList {
        /// <summary>
        /// Only this same-named method is typed; inherited members such as AddRange(ICollection)
        /// stay untyped and can bring in non-string elements.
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
                // Foreign elements brought in that way go unnoticed until this cast reads them.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CollationCollection : System.Collections.ArrayList {
        /// <summary>
        /// Contains, IndexOf and Remove compare stored strings ordinally, so "X" and "x" count as
        /// different elements.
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
        /// Get and set both take 0 to Count - 1; on an empty collection every index throws.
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
    /// Typed ArrayList wrapper for ColumnGroupingType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ColumnGroupingTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Changes made to obj after the call are visible through this[Count - 1], since the list
        /// keeps the same reference.
        /// </summary>
        public ColumnGroupingType Add(ColumnGroupingType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public ColumnGroupingType Add() {
            // The element starts in whatever state the parameterless constructor leaves it; the
            // caller fills it in through the returned reference.
            return this.Add(new ColumnGroupingType());
        }
        
        public void Insert(int index, ColumnGroupingType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// A separately built element with the same contents is removed only if the element type's
        /// Equals compares contents; otherwise only the stored instance matches.
        /// </summary>
        public void Remove(ColumnGroupingType obj) {
            base.Remove(obj);
        }
        
        public new ColumnGroupingType this[int index] {
            get {
                // ColumnGroupingsType is a different type: an element of it stored here through
                // the base class fails this cast.
                return ((ColumnGroupingType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for ColumnGroupingsType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ColumnGroupingsTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Returning the stored reference lets a caller append a freshly built element and keep
        /// hold of it in one expression.
        /// </summary>
        public ColumnGroupingsType Add(ColumnGroupingsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public ColumnGroupingsType Add() {
            // Nothing is set on the new element beyond what its constructor does.
            return this.Add(new ColumnGroupingsType());
        }
        
        /// <summary>
        /// Inserting null is allowed, and later reads of that slot return null.
        /// </summary>
        public void Insert(int index, ColumnGroupingsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(ColumnGroupingsType obj) {
            base.Remove(obj);
        }
        
        public new ColumnGroupingsType this[int index] {
            get {
                // The cast succeeds only for ColumnGroupingsType or a derived type; a
                // ColumnGroupingType element does not pass.
                return ((ColumnGroupingsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CommandTextCollection : System.Collections.ArrayList {
        /// <summary>
        /// No length limit is applied; the string is kept as given, line breaks included.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Each call removes one occurrence; to drop every copy of a value, repeat Remove while
        /// Contains reports it.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        public new string this[int index] {
            get {
                return ((string)(base[index]));
            }
            set {
                // Assigning null empties the slot's value but keeps the slot, so Count stays the
                // same.
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class CrossAtCollection : System.Collections.ArrayList {
        /// <summary>
        /// The return value is the argument even when it is null, so it tells nothing about
        /// success; the call either stores the value or throws.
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
            // Indexes are not clamped: this[-1] throws ArgumentOutOfRangeException.
            get {
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for DataElementOutput elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataElementOutputCollection : System.Collections.ArrayList {
        /// <summary>
        /// The enum value is boxed when stored; a boxed enum equals only a box of the same enum
        /// type holding the same value.
        /// </summary>
        public DataElementOutput Add(DataElementOutput obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends DataElementOutput.Auto as the default.
        /// </summary>
        public DataElementOutput Add() {
            // Auto is the first member declared in DataElementOutput, so this stores the value 0,
            // the same as default(DataElementOutput).
            return this.Add(DataElementOutput.Auto);
        }
        
        public void Insert(int index, DataElementOutput obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Since Enum.Equals also checks the type, Remove(DataElementOutput.Auto) does not remove a
        /// boxed int 0 stored through the base class.
        /// </summary>
        public void Remove(DataElementOutput obj) {
            base.Remove(obj);
        }
        
        public new DataElementOutput this[int index] {
            get {
                // A null slot, which only base members can create, throws NullReferenceException
                // when unboxed here.
                return ((DataElementOutput)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataProviderCollection : System.Collections.ArrayList {
        /// <summary>
        /// There is no parameterless Add for string elements, so a value must be supplied up front,
        /// unlike the object-type collections that create a default element.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// The inherited Remove(object) is still reachable with an object argument; this overload
        /// only wins when the argument's static type is string.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        public new string this[int index] {
            get {
                // The element is returned as stored; nothing is copied, though strings cannot be
                // changed in place anyway.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataSchemaCollection : System.Collections.ArrayList {
        /// <summary>
        /// No locking is done; concurrent writers need their own lock, and an
        /// ArrayList.Synchronized wrapper would expose only the untyped base members.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// An absent value leaves Count unchanged; compare Count before and after the call to learn
        /// whether anything was removed.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        public new string this[int index] {
            get {
                // Reading never changes the list; an index out of range throws instead of
                // returning null.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DataSetNameCollection : System.Collections.ArrayList {
        /// <summary>
        /// The same string may appear several times; nothing here keeps the values unique.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Equal strings are indistinguishable, so when duplicates exist it is the one at the
        /// lowest index that goes.
        /// </summary>
        public void Remove(string obj) {
            base.Remove(obj);
        }
        
        public new string this[int index] {
            get {
                return ((string)(base[index]));
            }
            set {
                // Replacing a value keeps its position; the elements around it do not move.
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for DrillthroughType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class DrillthroughTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Adding the same instance to two collections makes both hold it, and an edit through one
        /// shows in the other.
        /// </summary>
        public DrillthroughType Add(DrillthroughType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public DrillthroughType Add() {
            // Appends at the end; to place a new default element elsewhere, construct it and pass
            // it to Insert.
            return this.Add(new DrillthroughType());
        }
        
        public void Insert(int index, DrillthroughType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removal shifts every later element down one index, so indexes taken before the call no
        /// longer point at the same elements.
        /// </summary>
        public void Remove(DrillthroughType obj) {
            base.Remove(obj);
        }
        
        public new DrillthroughType this[int index] {
            get {
                // A null slot reads back as null, so callers that index into this collection
                // should check before using members of the result.
                return ((DrillthroughType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class EnabledCollection : System.Collections.ArrayList {
        /// <summary>
        /// The parameter cannot be null, so a null reaches this list only through base members, and
        /// the typed getter then throws on it.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Remove(false) on a list that holds no false does nothing and raises no exception.
        /// </summary>
        public void Remove(bool obj) {
            base.Remove(obj);
        }
        
        public new bool this[int index] {
            get {
                // Each read unboxes a fresh bool; changing the result does not touch the stored
                // element.
                return ((bool)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for FiltersType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class FiltersTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores the reference passed in, so one element object can be shared between lists.
        /// </summary>
        public FiltersType Add(FiltersType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public FiltersType Add() {
            // The returned element is the one now stored at Count - 1, so filling it in needs no
            // later lookup by index.
            return this.Add(new FiltersType());
        }
        
        public void Insert(int index, FiltersType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// The typed overload compares through the element's Equals, the same rule as the inherited
        /// Contains and IndexOf.
        /// </summary>
        public void Remove(FiltersType obj) {
            base.Remove(obj);
        }
        
        public new FiltersType this[int index] {
            get {
                return ((FiltersType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class FontSizeCollection : System.Collections.ArrayList {
        /// <summary>
        /// The value is kept as text; nothing here parses or checks its contents.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Matching is exact and ordinal: a value that differs only by surrounding spaces is not
        /// found.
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class FontWeightCollection : System.Collections.ArrayList {
        /// <summary>
        /// Duplicates and nulls are stored as given.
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
            // A foreign element from the base members throws InvalidCastException here instead of
            // being converted with ToString.
            get {
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for GroupingType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class GroupingTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// The argument is stored as is; a GroupingType added twice fills two slots that share one
        /// object.
        /// </summary>
        public GroupingType Add(GroupingType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public GroupingType Add() {
            // Each call appends one more element, so calling it in a loop of n passes adds n
            // separate groupings.
            return this.Add(new GroupingType());
        }
        
        public void Insert(int index, GroupingType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(GroupingType obj) {
            base.Remove(obj);
        }
        
        /// <summary>
        /// Hiding the base indexer is compile-time only: a reference typed ArrayList reaches the
        /// object indexer and skips this cast.
        /// </summary>
        public new GroupingType this[int index] {
            get {
                return ((GroupingType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class InclinationCollection : System.Collections.ArrayList {
        /// <summary>
        /// The string is not converted to a number; the collection stores text only.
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
                // Inherited Sort orders strings with Comparer.Default, which is culture-sensitive,
                // while Remove and IndexOf match ordinally, so the two can disagree on which
                // strings are equal.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class InsidePlotAreaCollection : System.Collections.ArrayList {
        /// <summary>
        /// The value is boxed on each Add; the list holds its own copies, unaffected by later
        /// changes to the caller's variable.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(bool obj) {
            // The bool is boxed again just to compare it; the first stored element equal to it is
            // removed.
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class InstanceNameCollection : System.Collections.ArrayList {
        /// <summary>
        /// Like the other string collections, this overload returns the string rather than the int
        /// index ArrayList.Add gives.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Case matters when matching: removing a value in another letter case leaves the stored
        /// one untouched.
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class InteractiveWidthCollection : System.Collections.ArrayList {
        /// <summary>
        /// Any string, including the empty one, is accepted and stored unchanged.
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
            // A slot set to null by the typed setter reads back as null, not as an empty string.
            get {
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class LeftMarginCollection : System.Collections.ArrayList {
        /// <summary>
        /// Text is stored as given; nothing here checks or normalises its format.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removing shifts later elements down, so a loop that removes while counting upward by
        /// index skips the element after each removal.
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
    /// Typed ArrayList wrapper for LineType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class LineTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// The list and the caller share the stored LineType, so edits after adding still show in
        /// the list.
        /// </summary>
        public LineType Add(LineType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public LineType Add() {
            // Built with the parameterless constructor; nothing else is initialised here.
            return this.Add(new LineType());
        }
        
        public void Insert(int index, LineType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(LineType obj) {
            base.Remove(obj);
        }
        
        public new LineType this[int index] {
            get {
                // The cast passes null through; only a non-null element of an unrelated type
                // throws.
                return ((LineType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for MatrixCellType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MatrixCellTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Returns obj so a caller can add an element it built and keep using the same variable.
        /// </summary>
        public MatrixCellType Add(MatrixCellType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public MatrixCellType Add() {
            // Every call allocates a new MatrixCellType, even when an equal element already exists
            // in the list.
            return this.Add(new MatrixCellType());
        }
        
        public void Insert(int index, MatrixCellType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(MatrixCellType obj) {
            // Removing one cell does not touch any other element; later cells move down one index.
            base.Remove(obj);
        }
        
        public new MatrixCellType this[int index] {
            get {
                return ((MatrixCellType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for MatrixRowType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MatrixRowTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores a reference, not a copy; the inherited Clone likewise makes a shallow copy whose
        /// slots share these element objects.
        /// </summary>
        public MatrixRowType Add(MatrixRowType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public MatrixRowType Add() {
            // The new row is appended after all existing elements, at index Count - 1.
            return this.Add(new MatrixRowType());
        }
        
        public void Insert(int index, MatrixRowType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(MatrixRowType obj) {
            base.Remove(obj);
        }
        
        public new MatrixRowType this[int index] {
            get {
                // Getting never creates an element: an index not yet filled throws instead of
                // returning a new default row.
                return ((MatrixRowType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class MaxCollection : System.Collections.ArrayList {
        /// <summary>
        /// The value is stored as text, not compared or ordered numerically; inherited Sort orders
        /// it as a string.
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PaddingLeftCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stored unchanged, whatever the text contains.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Remove(null) is allowed and deletes the first null slot if one exists.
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
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PageBreakAtStartCollection : System.Collections.ArrayList {
        /// <summary>
        /// The return value echoes the argument, true or false, not whether the element was added.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Only the first matching value goes: on [false, false], Remove(false) leaves [false].
        /// </summary>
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
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PageWidthCollection : System.Collections.ArrayList {
        /// <summary>
        /// No conversion happens on the way in or out; the caller reads back exactly the string it
        /// stored.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// A value not present leaves the list as it was.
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
    /// Typed ArrayList wrapper for ParametersType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ParametersTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Adding the same ParametersType twice stores two references to one object, so removing
        /// one leaves the other in place.
        /// </summary>
        public ParametersType Add(ParametersType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public ParametersType Add() {
            // The new element comes from the parameterless constructor and is returned so the
            // caller can fill it in.
            return this.Add(new ParametersType());
        }
        
        public void Insert(int index, ParametersType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(ParametersType obj) {
            base.Remove(obj);
        }
        
        public new ParametersType this[int index] {
            get {
                return ((ParametersType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for int elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PerspectiveCollection : System.Collections.ArrayList {
        /// <summary>
        /// The int is boxed on the way in; the returned value is the argument, not its index.
        /// </summary>
        public int Add(int obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, int obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Matches by value, not position: on [5, 0, 7], Remove(0) leaves [5, 7], while the
        /// inherited RemoveAt(0) would leave [0, 7].
        /// </summary>
        public void Remove(int obj) {
            base.Remove(obj);
        }
        
        public new int this[int index] {
            get {
                // Unboxing needs a boxed int; a null slot from the base members throws
                // NullReferenceException.
                return ((int)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for int elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PointWidthCollection : System.Collections.ArrayList {
        /// <summary>
        /// Any int is accepted, negative values and zero included; no range is checked here.
        /// </summary>
        public int Add(int obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, int obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(int obj) {
            base.Remove(obj);
        }
        
        public new int this[int index] {
            get {
                // Unboxing needs an exact boxed int: a long 3 stored through the base Add(object)
                // throws InvalidCastException here even though it fits in an int.
                return ((int)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PrintOnFirstPageCollection : System.Collections.ArrayList {
        /// <summary>
        /// The bool is boxed on entry; the typed overload is picked whenever the argument is a bool
        /// expression.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removing a value absent from the list leaves Count unchanged and raises no exception.
        /// </summary>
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
    /// Typed ArrayList wrapper for bool elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class PrintOnLastPageCollection : System.Collections.ArrayList {
        /// <summary>
        /// Each Add appends one more boxed bool, and repeated values are all kept.
        /// </summary>
        public bool Add(bool obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, bool obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(bool obj) {
            base.Remove(obj);
        }
        
        public new bool this[int index] {
            get {
                // A box of another type, even an int 1 stored through the base class, throws
                // InvalidCastException instead of being read as true.
                return ((bool)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for SeriesGroupingsType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class SeriesGroupingsTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores and returns the same reference; later edits to it appear in the list.
        /// </summary>
        public SeriesGroupingsType Add(SeriesGroupingsType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public SeriesGroupingsType Add() {
            // Appends a new SeriesGroupingsType at the end and hands it back for filling in.
            return this.Add(new SeriesGroupingsType());
        }
        
        public void Insert(int index, SeriesGroupingsType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(SeriesGroupingsType obj) {
            base.Remove(obj);
        }
        
        public new SeriesGroupingsType this[int index] {
            get {
                return ((SeriesGroupingsType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class SortExpressionScopeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores text without checking what it contains.
        /// </summary>
        public string Add(string obj) {
            base.Add(obj);
            return obj;
        }
        
        public void Insert(int index, string obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Ordinal, case-sensitive matching decides which element goes.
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
    /// Typed ArrayList wrapper for StaticColumnType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class StaticColumnTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Shares the stored reference with the caller, as the other object-type collections do.
        /// </summary>
        public StaticColumnType Add(StaticColumnType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public StaticColumnType Add() {
            // Two calls append two separate instances, not one element twice.
            return this.Add(new StaticColumnType());
        }
        
        public void Insert(int index, StaticColumnType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(StaticColumnType obj) {
            base.Remove(obj);
        }
        
        public new StaticColumnType this[int index] {
            get {
                return ((StaticColumnType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for StyleType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class StyleTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// The same StyleType may be added to several collections; all of them then share its
        /// state.
        /// </summary>
        public StyleType Add(StyleType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public StyleType Add() {
            // The new StyleType is appended at index Count - 1 and returned for filling in.
            return this.Add(new StyleType());
        }
        
        public void Insert(int index, StyleType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(StyleType obj) {
            base.Remove(obj);
        }
        
        public new StyleType this[int index] {
            get {
                // A null slot reads back as null; any element that is not a StyleType throws
                // InvalidCastException.
                return ((StyleType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for ToggleImageType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ToggleImageTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores obj as given, null included.
        /// </summary>
        public ToggleImageType Add(ToggleImageType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public ToggleImageType Add() {
            // Creates a ToggleImageType with its parameterless constructor and appends it.
            return this.Add(new ToggleImageType());
        }
        
        public void Insert(int index, ToggleImageType obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(ToggleImageType obj) {
            base.Remove(obj);
        }
        
        public new ToggleImageType this[int index] {
            get {
                return ((ToggleImageType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for string elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ToggleItemCollection : System.Collections.ArrayList {
        /// <summary>
        /// Accepts any string, null included, and returns it unchanged.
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
                // A non-string element added through the base members throws here on read.
                return ((string)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for UsedInQuery elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class UsedInQueryCollection : System.Collections.ArrayList {
        /// <summary>
        /// The value is boxed on the way in; boxed values of another enum type never compare equal
        /// to it.
        /// </summary>
        public UsedInQuery Add(UsedInQuery obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends UsedInQuery.Auto as the default.
        /// </summary>
        public UsedInQuery Add() {
            // UsedInQuery declares False, True and Auto in that order, so this stores 2, not
            // default(UsedInQuery), which is False (0); a caller wanting False must pass it
            // explicitly.
            return this.Add(UsedInQuery.Auto);
        }
        
        public void Insert(int index, UsedInQuery obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// Removes only the first element equal to the given value; values of other types stored
        /// through the base class never match.
        /// </summary>
        public void Remove(UsedInQuery obj) {
            base.Remove(obj);
        }
        
        public new UsedInQuery this[int index] {
            get {
                // A null slot, reachable only through base members, throws NullReferenceException
                // when unboxed.
                return ((UsedInQuery)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }

    /// <summary>
    /// Typed ArrayList wrapper for ValuesType elements.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    public class ValuesTypeCollection : System.Collections.ArrayList {
        /// <summary>
        /// Stores the given ValuesType reference; edits made after adding show through the list.
        /// </summary>
        public ValuesType Add(ValuesType obj) {
            base.Add(obj);
            return obj;
        }
        
        /// <summary>
        /// Appends a new default element and returns it for filling in.
        /// </summary>
        public ValuesType Add() {
            // Appends a new ValuesType from its parameterless constructor and returns it so the
            // caller can fill it in.
            return this.Add(new ValuesType());
        }
        
        public void Insert(int index, ValuesType obj) {
            base.Insert(index, obj);
        }
        
        /// <summary>
        /// When nothing matches, the list is left as it was.
        /// </summary>
        public void Remove(ValuesType obj) {
            base.Remove(obj);
        }
        
        public new ValuesType this[int index] {
            get {
                // A null slot reads back as null; a non-ValuesType element throws
                // InvalidCastException.
                return ((ValuesType)(base[index]));
            }
            set {
                base[index] = value;
            }
        }
    }
}
