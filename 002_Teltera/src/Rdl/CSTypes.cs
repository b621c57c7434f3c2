namespace Rdl
{
    /// <summary>
    /// Class version of Top
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TopCollection : System.Collections.Specialized.StringCollection
    {
        /// <summary>
        /// Adds an element of type string to the end of the TopCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the TopCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // StringCollection.Add returns the new index, but this overload hides it and returns
            // the string instead. Callers that hold the list as a StringCollection still get the
            // index.
            base.Add(obj);
            // The same reference that was passed in is returned, so a call can be chained inside
            // an expression.
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the TopCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // The index may equal Count, which appends. Any value below zero or above Count throws
            // ArgumentOutOfRangeException.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the TopCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the TopCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first matching string is removed, compared by string equality. If no string
            // matches, nothing happens and no exception is thrown.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // No cast is needed because StringCollection already stores strings. An index outside
            // 0..Count-1 throws ArgumentOutOfRangeException.
            get { return base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Class version of ProjectionMode
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ProjectionModeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type ProjectionMode to the end of the ProjectionModeCollection.
        /// </summary>
        /// <param name="obj">The ProjectionMode to be added to the end of the ProjectionModeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public ProjectionMode Add(ProjectionMode obj)
        {
            // ArrayList.Add returns the new index and that value is dropped here. Because
            // ArrayList.Add is not virtual, this method only hides it. Code that holds the list as
            // an ArrayList or IList can store any object, and the typed indexer then throws
            // InvalidCastException when it reads that element.
            base.Add(obj);
            // The argument is returned, not the position it was stored at. Callers that need the
            // position must use Count - 1 right after the call.
            return obj;
        }

        /// <summary>
        /// Adds an element of type ProjectionMode to the ProjectionModeCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public ProjectionMode Add()
        {
            // The parameterless overload always adds ProjectionMode.Perspective. Changing this
            // default changes what every caller of Add() gets.
            return Add(ProjectionMode.Perspective);
        }
        
        /// <summary>
        /// Inserts an element of type ProjectionMode into the ProjectionModeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The ProjectionMode to insert. The value can be null.</param>
        public void Insert(int index, ProjectionMode obj)
        {
            // ProjectionMode is stored boxed. Insert accepts an index from 0 to Count, where Count
            // appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type ProjectionMode from the ProjectionModeCollection.
        /// </summary>
        /// <param name="obj">The ProjectionMode to remove from the ProjectionModeCollection. The value can be null.</param>
        public void Remove(ProjectionMode obj)
        {
            // The boxed value is compared with Equals, so the first element holding the same
            // ProjectionMode value is removed. Duplicates after it stay. If no element matches,
            // the call does nothing.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public ProjectionMode this[int index]
        {
            // The unbox cast requires the stored object to be a ProjectionMode. An element added
            // through the untyped ArrayList members with another type makes this throw
            // InvalidCastException.
            get	{ return (ProjectionMode) base[index]; }
            // Assigning boxes the value again. The index must already exist, because this setter
            // never grows the list.
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of PaddingTop
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class PaddingTopCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the PaddingTopCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the PaddingTopCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The element is stored as object. Values added through the base ArrayList members
            // bypass the string parameter, and the getter then fails on them.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the PaddingTopCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count inclusive. Later elements shift up by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the PaddingTopCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the PaddingTopCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // String equality decides the match, not reference identity. Only the first equal
            // entry is removed, and a missing entry is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The cast to string passes a null element through unchanged. Any non-string object
            // added through the base class throws InvalidCastException here.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of FieldType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class FieldTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type FieldType to the end of the FieldTypeCollection.
        /// </summary>
        /// <param name="obj">The FieldType to be added to the end of the FieldTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public FieldType Add(FieldType obj)
        {
            // The reference is stored as is, so changes made later to the FieldType through the
            // returned value also show in the list.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type FieldType to the FieldTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public FieldType Add()
        {
            // Each call creates and adds a new FieldType with its constructor defaults, so
            // repeated calls add distinct objects.
            return Add(new FieldType());
        }
        
        /// <summary>
        /// Inserts an element of type FieldType into the FieldTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The FieldType to insert. The value can be null.</param>
        public void Insert(int index, FieldType obj)
        {
            // A null reference may be inserted. Readers of the list must expect null elements.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type FieldType from the FieldTypeCollection.
        /// </summary>
        /// <param name="obj">The FieldType to remove from the FieldTypeCollection. The value can be null.</param>
        public void Remove(FieldType obj)
        {
            // Matching uses the Equals method of the stored objects. Only the first match is
            // removed, and a missing element is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public FieldType this[int index]
        {
            // A null element returns null. An element of any other type throws
            // InvalidCastException.
            get	{ return (FieldType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of BackgroundGradientEndColor
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class BackgroundGradientEndColorCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the BackgroundGradientEndColorCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the BackgroundGradientEndColorCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is kept without any check of its content, so this list enforces no colour
            // format.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the BackgroundGradientEndColorCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends. A larger index throws ArgumentOutOfRangeException.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the BackgroundGradientEndColorCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the BackgroundGradientEndColorCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Removal stops after the first equal string, and duplicates after it remain.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only elements that are strings or null.
            get	{ return (string)base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of GroupExpressionsType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GroupExpressionsTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type GroupExpressionsType to the end of the GroupExpressionsTypeCollection.
        /// </summary>
        /// <param name="obj">The GroupExpressionsType to be added to the end of the GroupExpressionsTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public GroupExpressionsType Add(GroupExpressionsType obj)
        {
            // The returned object is the same instance that is now held in the list.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type GroupExpressionsType to the GroupExpressionsTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public GroupExpressionsType Add()
        {
            // Each call adds a newly constructed GroupExpressionsType, never a shared one.
            return Add(new GroupExpressionsType());
        }
        
        /// <summary>
        /// Inserts an element of type GroupExpressionsType into the GroupExpressionsTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The GroupExpressionsType to insert. The value can be null.</param>
        public void Insert(int index, GroupExpressionsType obj)
        {
            // Insert shifts every element from the index onward one place later.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type GroupExpressionsType from the GroupExpressionsTypeCollection.
        /// </summary>
        /// <param name="obj">The GroupExpressionsType to remove from the GroupExpressionsTypeCollection. The value can be null.</param>
        public void Remove(GroupExpressionsType obj)
        {
            // Equals on the element type decides which entry is removed. A null argument removes
            // the first null entry, if there is one.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public GroupExpressionsType this[int index]
        {
            // The cast throws InvalidCastException for any element that is not a
            // GroupExpressionsType.
            get	{ return (GroupExpressionsType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Language
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class LanguageCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the LanguageCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the LanguageCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // Any string is accepted, including null and empty, and no language code is checked.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the LanguageCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the LanguageCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the LanguageCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // An absent value leaves the list unchanged and throws nothing.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // Elements stored through the base members must be strings, or this cast throws.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of QueryType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class QueryTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type QueryType to the end of the QueryTypeCollection.
        /// </summary>
        /// <param name="obj">The QueryType to be added to the end of the QueryTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public QueryType Add(QueryType obj)
        {
            // The new index from ArrayList.Add is discarded, and the added object is returned
            // instead.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type QueryType to the QueryTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public QueryType Add()
        {
            // Each call stores a fresh QueryType built with its constructor defaults.
            return Add(new QueryType());
        }
        
        /// <summary>
        /// Inserts an element of type QueryType into the QueryTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The QueryType to insert. The value can be null.</param>
        public void Insert(int index, QueryType obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type QueryType from the QueryTypeCollection.
        /// </summary>
        /// <param name="obj">The QueryType to remove from the QueryTypeCollection. The value can be null.</param>
        public void Remove(QueryType obj)
        {
            // Only the first entry equal under Equals is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public QueryType this[int index]
        {
            // The indexer throws InvalidCastException if a foreign type was added through
            // ArrayList.
            get	{ return (QueryType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of ActionType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ActionTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type ActionType to the end of the ActionTypeCollection.
        /// </summary>
        /// <param name="obj">The ActionType to be added to the end of the ActionTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public ActionType Add(ActionType obj)
        {
            // The ActionType is stored by reference, so the list and the caller share one
            // instance.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type ActionType to the ActionTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public ActionType Add()
        {
            // Each call adds a separate new ActionType.
            return Add(new ActionType());
        }
        
        /// <summary>
        /// Inserts an element of type ActionType into the ActionTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The ActionType to insert. The value can be null.</param>
        public void Insert(int index, ActionType obj)
        {
            // Inserting at Count appends. Negative indexes and indexes past Count throw.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type ActionType from the ActionTypeCollection.
        /// </summary>
        /// <param name="obj">The ActionType to remove from the ActionTypeCollection. The value can be null.</param>
        public void Remove(ActionType obj)
        {
            // A missing element is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public ActionType this[int index]
        {
            // The element must be an ActionType or null.
            get	{ return (ActionType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of SeriesGroupingType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SeriesGroupingTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type SeriesGroupingType to the end of the SeriesGroupingTypeCollection.
        /// </summary>
        /// <param name="obj">The SeriesGroupingType to be added to the end of the SeriesGroupingTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public SeriesGroupingType Add(SeriesGroupingType obj)
        {
            // The returned value is the argument itself, not its index.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type SeriesGroupingType to the SeriesGroupingTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public SeriesGroupingType Add()
        {
            // Each call constructs a new SeriesGroupingType.
            return Add(new SeriesGroupingType());
        }
        
        /// <summary>
        /// Inserts an element of type SeriesGroupingType into the SeriesGroupingTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The SeriesGroupingType to insert. The value can be null.</param>
        public void Insert(int index, SeriesGroupingType obj)
        {
            // Later elements move up by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type SeriesGroupingType from the SeriesGroupingTypeCollection.
        /// </summary>
        /// <param name="obj">The SeriesGroupingType to remove from the SeriesGroupingTypeCollection. The value can be null.</param>
        public void Remove(SeriesGroupingType obj)
        {
            // Only the first match under Equals is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public SeriesGroupingType this[int index]
        {
            // The cast fails on elements of other types added through the base class.
            get	{ return (SeriesGroupingType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of TableGroupsType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TableGroupsTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type TableGroupsType to the end of the TableGroupsTypeCollection.
        /// </summary>
        /// <param name="obj">The TableGroupsType to be added to the end of the TableGroupsTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public TableGroupsType Add(TableGroupsType obj)
        {
            // The list keeps a reference, so it does not copy the TableGroupsType.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type TableGroupsType to the TableGroupsTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public TableGroupsType Add()
        {
            // Each call adds a distinct new TableGroupsType.
            return Add(new TableGroupsType());
        }
        
        /// <summary>
        /// Inserts an element of type TableGroupsType into the TableGroupsTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The TableGroupsType to insert. The value can be null.</param>
        public void Insert(int index, TableGroupsType obj)
        {
            // The index must lie between 0 and Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type TableGroupsType from the TableGroupsTypeCollection.
        /// </summary>
        /// <param name="obj">The TableGroupsType to remove from the TableGroupsTypeCollection. The value can be null.</param>
        public void Remove(TableGroupsType obj)
        {
            // If nothing matches, the call has no effect.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public TableGroupsType this[int index]
        {
            // The element must be a TableGroupsType or null.
            get	{ return (TableGroupsType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Size
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SizeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the SizeCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the SizeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The size text is stored as given. No unit or number check happens here.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the SizeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the SizeCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the SizeCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Matching uses string equality, and only the first match is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // Only strings or null can be read back through this indexer.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of DataElementStyle
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataElementStyleCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type DataElementStyle to the end of the DataElementStyleCollection.
        /// </summary>
        /// <param name="obj">The DataElementStyle to be added to the end of the DataElementStyleCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public DataElementStyle Add(DataElementStyle obj)
        {
            // DataElementStyle is boxed into the ArrayList.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type DataElementStyle to the DataElementStyleCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public DataElementStyle Add()
        {
            // Add() always adds DataElementStyle.Auto.
            return Add(DataElementStyle.Auto);
        }
        
        /// <summary>
        /// Inserts an element of type DataElementStyle into the DataElementStyleCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The DataElementStyle to insert. The value can be null.</param>
        public void Insert(int index, DataElementStyle obj)
        {
            // The value is boxed again on insert, and the index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type DataElementStyle from the DataElementStyleCollection.
        /// </summary>
        /// <param name="obj">The DataElementStyle to remove from the DataElementStyleCollection. The value can be null.</param>
        public void Remove(DataElementStyle obj)
        {
            // The first element with an equal enum value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public DataElementStyle this[int index]
        {
            // The cast throws unless the stored object is a boxed DataElementStyle.
            get	{ return (DataElementStyle) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of NumeralVariant
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class NumeralVariantCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the NumeralVariantCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the NumeralVariantCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is stored without any check.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the NumeralVariantCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the NumeralVariantCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the NumeralVariantCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // A missing string is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // Elements added through the base class must be strings for this cast to work.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of PageBreakAtEnd
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class PageBreakAtEndCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the PageBreakAtEndCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the PageBreakAtEndCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The bool is boxed. Duplicate true and false values are all kept.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the PageBreakAtEndCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the PageBreakAtEndCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // Insert shifts the later flags by one place.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the PageBreakAtEndCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the PageBreakAtEndCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first element equal to the given flag is removed. For example,
            // Remove(false) on [true, false, false] leaves [true, false].
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The unbox cast throws InvalidCastException for any element that is not a bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of LegendType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class LegendTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type LegendType to the end of the LegendTypeCollection.
        /// </summary>
        /// <param name="obj">The LegendType to be added to the end of the LegendTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public LegendType Add(LegendType obj)
        {
            // The returned value is the same LegendType instance that the list now holds.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type LegendType to the LegendTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public LegendType Add()
        {
            // Each call adds a new LegendType.
            return Add(new LegendType());
        }
        
        /// <summary>
        /// Inserts an element of type LegendType into the LegendTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The LegendType to insert. The value can be null.</param>
        public void Insert(int index, LegendType obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type LegendType from the LegendTypeCollection.
        /// </summary>
        /// <param name="obj">The LegendType to remove from the LegendTypeCollection. The value can be null.</param>
        public void Remove(LegendType obj)
        {
            // Equals on LegendType decides the match.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public LegendType this[int index]
        {
            // The element must be a LegendType or null.
            get	{ return (LegendType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Sizing
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SizingCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type Sizing to the end of the SizingCollection.
        /// </summary>
        /// <param name="obj">The Sizing to be added to the end of the SizingCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public Sizing Add(Sizing obj)
        {
            // The Sizing value is boxed on add.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type Sizing to the SizingCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public Sizing Add()
        {
            // Add() always adds Sizing.AutoSize.
            return Add(Sizing.AutoSize);
        }
        
        /// <summary>
        /// Inserts an element of type Sizing into the SizingCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The Sizing to insert. The value can be null.</param>
        public void Insert(int index, Sizing obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type Sizing from the SizingCollection.
        /// </summary>
        /// <param name="obj">The Sizing to remove from the SizingCollection. The value can be null.</param>
        public void Remove(Sizing obj)
        {
            // Only the first element with an equal value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public Sizing this[int index]
        {
            // The cast requires a boxed Sizing.
            get	{ return (Sizing) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of FilterType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class FilterTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type FilterType to the end of the FilterTypeCollection.
        /// </summary>
        /// <param name="obj">The FilterType to be added to the end of the FilterTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public FilterType Add(FilterType obj)
        {
            // The FilterType is stored by reference.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type FilterType to the FilterTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public FilterType Add()
        {
            // Each call builds a new FilterType.
            return Add(new FilterType());
        }
        
        /// <summary>
        /// Inserts an element of type FilterType into the FilterTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The FilterType to insert. The value can be null.</param>
        public void Insert(int index, FilterType obj)
        {
            // Later elements shift up by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type FilterType from the FilterTypeCollection.
        /// </summary>
        /// <param name="obj">The FilterType to remove from the FilterTypeCollection. The value can be null.</param>
        public void Remove(FilterType obj)
        {
            // A missing filter leaves the list unchanged.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public FilterType this[int index]
        {
            // The element must be a FilterType or null.
            get	{ return (FilterType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of ColumnSpacing
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ColumnSpacingCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the ColumnSpacingCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the ColumnSpacingCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The spacing text is stored as given, with no unit check.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the ColumnSpacingCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the ColumnSpacingCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the ColumnSpacingCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Parent
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ParentCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the ParentCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the ParentCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // No check is made that the name refers to anything.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the ParentCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the ParentCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the ParentCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // A missing entry is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The cast fails on elements that are not strings.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of TableCellType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TableCellTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type TableCellType to the end of the TableCellTypeCollection.
        /// </summary>
        /// <param name="obj">The TableCellType to be added to the end of the TableCellTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public TableCellType Add(TableCellType obj)
        {
            // The TableCellType is stored by reference and returned unchanged.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type TableCellType to the TableCellTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public TableCellType Add()
        {
            // Each call adds a distinct new TableCellType.
            return Add(new TableCellType());
        }
        
        /// <summary>
        /// Inserts an element of type TableCellType into the TableCellTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The TableCellType to insert. The value can be null.</param>
        public void Insert(int index, TableCellType obj)
        {
            // Insert shifts every cell after the index.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type TableCellType from the TableCellTypeCollection.
        /// </summary>
        /// <param name="obj">The TableCellType to remove from the TableCellTypeCollection. The value can be null.</param>
        public void Remove(TableCellType obj)
        {
            // Equals decides which cell is removed, and only the first match goes.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public TableCellType this[int index]
        {
            // The element must be a TableCellType or null.
            get	{ return (TableCellType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Reverse
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ReverseCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the ReverseCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the ReverseCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The flag is boxed, and duplicates are allowed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the ReverseCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the ReverseCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // The index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the ReverseCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the ReverseCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first equal flag is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The unbox cast requires a stored bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of InitialState
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class InitialStateCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the InitialStateCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the InitialStateCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The state text is not checked against any allowed set.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the InitialStateCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the InitialStateCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the InitialStateCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of GapDepth
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class GapDepthCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type int to the end of the GapDepthCollection.
        /// </summary>
        /// <param name="obj">The int to be added to the end of the GapDepthCollection.</param>
        /// <returns>The value that has been added.</returns>
        public int Add(int obj)
        {
            // The int is boxed. Zero and negative values are not rejected.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type int to the GapDepthCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public int Add()
        {
            // Add() adds 0.
            return Add((int)0);
        }
        
        /// <summary>
        /// Inserts an element of type int into the GapDepthCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The int to insert.</param>
        public void Insert(int index, int obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type int from the GapDepthCollection.
        /// </summary>
        /// <param name="obj">The int to remove from the GapDepthCollection.</param>
        public void Remove(int obj)
        {
            // The first element equal to the value is removed. For example, Remove(0) on [0, 5, 0]
            // leaves [5, 0].
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public int this[int index]
        {
            // Unboxing requires an exact int. A boxed long or short throws InvalidCastException.
            get	{ return (int) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of SortingType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SortingTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type SortingType to the end of the SortingTypeCollection.
        /// </summary>
        /// <param name="obj">The SortingType to be added to the end of the SortingTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public SortingType Add(SortingType obj)
        {
            // The SortingType is stored by reference.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type SortingType to the SortingTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public SortingType Add()
        {
            // Each call adds a new SortingType. The list order is the order kept.
            return Add(new SortingType());
        }
        
        /// <summary>
        /// Inserts an element of type SortingType into the SortingTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The SortingType to insert. The value can be null.</param>
        public void Insert(int index, SortingType obj)
        {
            // Insert lets a caller place an item at a chosen position, from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type SortingType from the SortingTypeCollection.
        /// </summary>
        /// <param name="obj">The SortingType to remove from the SortingTypeCollection. The value can be null.</param>
        public void Remove(SortingType obj)
        {
            // Only the first match under Equals is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public SortingType this[int index]
        {
            // The element must be a SortingType or null.
            get	{ return (SortingType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of TableColumnsType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TableColumnsTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type TableColumnsType to the end of the TableColumnsTypeCollection.
        /// </summary>
        /// <param name="obj">The TableColumnsType to be added to the end of the TableColumnsTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public TableColumnsType Add(TableColumnsType obj)
        {
            // The TableColumnsType instance is shared between the caller and the list.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type TableColumnsType to the TableColumnsTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public TableColumnsType Add()
        {
            // Each call adds a new TableColumnsType.
            return Add(new TableColumnsType());
        }
        
        /// <summary>
        /// Inserts an element of type TableColumnsType into the TableColumnsTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The TableColumnsType to insert. The value can be null.</param>
        public void Insert(int index, TableColumnsType obj)
        {
            // Later columns shift up by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type TableColumnsType from the TableColumnsTypeCollection.
        /// </summary>
        /// <param name="obj">The TableColumnsType to remove from the TableColumnsTypeCollection. The value can be null.</param>
        public void Remove(TableColumnsType obj)
        {
            // A missing element is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public TableColumnsType this[int index]
        {
            // The cast fails on foreign types added through the base class.
            get	{ return (TableColumnsType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of HeaderType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class HeaderTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type HeaderType to the end of the HeaderTypeCollection.
        /// </summary>
        /// <param name="obj">The HeaderType to be added to the end of the HeaderTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public HeaderType Add(HeaderType obj)
        {
            // The HeaderType is stored by reference.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type HeaderType to the HeaderTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public HeaderType Add()
        {
            // Each call adds a new HeaderType.
            return Add(new HeaderType());
        }
        
        /// <summary>
        /// Inserts an element of type HeaderType into the HeaderTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The HeaderType to insert. The value can be null.</param>
        public void Insert(int index, HeaderType obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type HeaderType from the HeaderTypeCollection.
        /// </summary>
        /// <param name="obj">The HeaderType to remove from the HeaderTypeCollection. The value can be null.</param>
        public void Remove(HeaderType obj)
        {
            // Only the first match is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public HeaderType this[int index]
        {
            // The element must be a HeaderType or null.
            get	{ return (HeaderType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of CanGrow
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class CanGrowCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the CanGrowCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the CanGrowCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The flag is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the CanGrowCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the CanGrowCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // The index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the CanGrowCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the CanGrowCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first equal flag is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The unbox cast requires a stored bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of MIMEType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MIMETypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the MIMETypeCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the MIMETypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The value is not checked as a MIME type.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the MIMETypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the MIMETypeCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the MIMETypeCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // A missing string is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Static
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class StaticCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the StaticCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the StaticCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The flag is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the StaticCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the StaticCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // Later flags shift by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the StaticCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the StaticCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first equal flag is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The unbox cast throws for any element that is not a bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of LineHeight
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class LineHeightCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the LineHeightCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the LineHeightCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The height text is stored unchecked.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the LineHeightCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the LineHeightCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the LineHeightCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of MultiValue
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MultiValueCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the MultiValueCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the MultiValueCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The flag is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the MultiValueCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the MultiValueCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the MultiValueCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the MultiValueCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first equal flag is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The element must be a bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of NumeralLanguage
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class NumeralLanguageCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the NumeralLanguageCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the NumeralLanguageCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is stored unchecked.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the NumeralLanguageCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the NumeralLanguageCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the NumeralLanguageCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // A missing string is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of RepeatWith
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class RepeatWithCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the RepeatWithCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the RepeatWithCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The name is stored as given.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the RepeatWithCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the RepeatWithCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the RepeatWithCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The cast fails on elements that are not strings.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of BookmarkLink
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class BookmarkLinkCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the BookmarkLinkCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the BookmarkLinkCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is stored without checking.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the BookmarkLinkCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the BookmarkLinkCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the BookmarkLinkCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of ShowGridLines
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ShowGridLinesCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type bool to the end of the ShowGridLinesCollection.
        /// </summary>
        /// <param name="obj">The bool to be added to the end of the ShowGridLinesCollection.</param>
        /// <returns>The value that has been added.</returns>
        public bool Add(bool obj)
        {
            // The flag is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type bool to the ShowGridLinesCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public bool Add()
        {
            // Add() adds false.
            return Add(false);
        }
        
        /// <summary>
        /// Inserts an element of type bool into the ShowGridLinesCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The bool to insert.</param>
        public void Insert(int index, bool obj)
        {
            // Later flags shift by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type bool from the ShowGridLinesCollection.
        /// </summary>
        /// <param name="obj">The bool to remove from the ShowGridLinesCollection.</param>
        public void Remove(bool obj)
        {
            // Only the first equal flag is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public bool this[int index]
        {
            // The element must be a bool.
            get	{ return (bool) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of MajorTickMarks
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MajorTickMarksCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type MajorTickMarks to the end of the MajorTickMarksCollection.
        /// </summary>
        /// <param name="obj">The MajorTickMarks to be added to the end of the MajorTickMarksCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public MajorTickMarks Add(MajorTickMarks obj)
        {
            // The enum value is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type MajorTickMarks to the MajorTickMarksCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public MajorTickMarks Add()
        {
            // Add() adds MajorTickMarks.None.
            return Add(MajorTickMarks.None);
        }
        
        /// <summary>
        /// Inserts an element of type MajorTickMarks into the MajorTickMarksCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The MajorTickMarks to insert. The value can be null.</param>
        public void Insert(int index, MajorTickMarks obj)
        {
            // The index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type MajorTickMarks from the MajorTickMarksCollection.
        /// </summary>
        /// <param name="obj">The MajorTickMarks to remove from the MajorTickMarksCollection. The value can be null.</param>
        public void Remove(MajorTickMarks obj)
        {
            // Only the first element with an equal value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public MajorTickMarks this[int index]
        {
            // The cast requires a boxed MajorTickMarks.
            get	{ return (MajorTickMarks) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of InteractiveHeight
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class InteractiveHeightCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the InteractiveHeightCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the InteractiveHeightCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The height text is stored unchecked.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the InteractiveHeightCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the InteractiveHeightCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the InteractiveHeightCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // A missing string is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of ColSpan
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class ColSpanCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type int to the end of the ColSpanCollection.
        /// </summary>
        /// <param name="obj">The int to be added to the end of the ColSpanCollection.</param>
        /// <returns>The value that has been added.</returns>
        public int Add(int obj)
        {
            // The int is boxed. Zero and negative values are accepted.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type int to the ColSpanCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public int Add()
        {
            // Add() adds 0.
            return Add((int)0);
        }
        
        /// <summary>
        /// Inserts an element of type int into the ColSpanCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The int to insert.</param>
        public void Insert(int index, int obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type int from the ColSpanCollection.
        /// </summary>
        /// <param name="obj">The int to remove from the ColSpanCollection.</param>
        public void Remove(int obj)
        {
            // Only the first equal int is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public int this[int index]
        {
            // Unboxing requires an exact int.
            get	{ return (int) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of MinorTickMarks
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class MinorTickMarksCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type MinorTickMarks to the end of the MinorTickMarksCollection.
        /// </summary>
        /// <param name="obj">The MinorTickMarks to be added to the end of the MinorTickMarksCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public MinorTickMarks Add(MinorTickMarks obj)
        {
            // The enum value is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type MinorTickMarks to the MinorTickMarksCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public MinorTickMarks Add()
        {
            // Add() adds MinorTickMarks.None.
            return Add(MinorTickMarks.None);
        }
        
        /// <summary>
        /// Inserts an element of type MinorTickMarks into the MinorTickMarksCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The MinorTickMarks to insert. The value can be null.</param>
        public void Insert(int index, MinorTickMarks obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type MinorTickMarks from the MinorTickMarksCollection.
        /// </summary>
        /// <param name="obj">The MinorTickMarks to remove from the MinorTickMarksCollection. The value can be null.</param>
        public void Remove(MinorTickMarks obj)
        {
            // Only the first equal value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public MinorTickMarks this[int index]
        {
            // The cast requires a boxed MinorTickMarks.
            get	{ return (MinorTickMarks) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of LinkToChild
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class LinkToChildCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the LinkToChildCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the LinkToChildCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is stored as given.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the LinkToChildCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the LinkToChildCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the LinkToChildCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of DataCellType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class DataCellTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type DataCellType to the end of the DataCellTypeCollection.
        /// </summary>
        /// <param name="obj">The DataCellType to be added to the end of the DataCellTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public DataCellType Add(DataCellType obj)
        {
            // The DataCellType is stored by reference.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type DataCellType to the DataCellTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public DataCellType Add()
        {
            // Each call adds a new DataCellType.
            return Add(new DataCellType());
        }
        
        /// <summary>
        /// Inserts an element of type DataCellType into the DataCellTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The DataCellType to insert. The value can be null.</param>
        public void Insert(int index, DataCellType obj)
        {
            // Later cells shift by one.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type DataCellType from the DataCellTypeCollection.
        /// </summary>
        /// <param name="obj">The DataCellType to remove from the DataCellTypeCollection. The value can be null.</param>
        public void Remove(DataCellType obj)
        {
            // Only the first match under Equals is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public DataCellType this[int index]
        {
            // The element must be a DataCellType or null.
            get	{ return (DataCellType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of Subtype
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SubtypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type Subtype to the end of the SubtypeCollection.
        /// </summary>
        /// <param name="obj">The Subtype to be added to the end of the SubtypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public Subtype Add(Subtype obj)
        {
            // The enum value is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type Subtype to the SubtypeCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public Subtype Add()
        {
            // Add() adds Subtype.Stacked.
            return Add(Subtype.Stacked);
        }
        
        /// <summary>
        /// Inserts an element of type Subtype into the SubtypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The Subtype to insert. The value can be null.</param>
        public void Insert(int index, Subtype obj)
        {
            // The index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type Subtype from the SubtypeCollection.
        /// </summary>
        /// <param name="obj">The Subtype to remove from the SubtypeCollection. The value can be null.</param>
        public void Remove(Subtype obj)
        {
            // Only the first equal value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public Subtype this[int index]
        {
            // The cast requires a boxed Subtype.
            get	{ return (Subtype) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of WallThickness
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class WallThicknessCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type int to the end of the WallThicknessCollection.
        /// </summary>
        /// <param name="obj">The int to be added to the end of the WallThicknessCollection.</param>
        /// <returns>The value that has been added.</returns>
        public int Add(int obj)
        {
            // The int is boxed, and no range is enforced.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type int to the WallThicknessCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public int Add()
        {
            // Add() adds 0.
            return Add((int)0);
        }
        
        /// <summary>
        /// Inserts an element of type int into the WallThicknessCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The int to insert.</param>
        public void Insert(int index, int obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type int from the WallThicknessCollection.
        /// </summary>
        /// <param name="obj">The int to remove from the WallThicknessCollection.</param>
        public void Remove(int obj)
        {
            // Only the first equal int is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public int this[int index]
        {
            // Unboxing requires an exact int.
            get	{ return (int) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of TitleType
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class TitleTypeCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type TitleType to the end of the TitleTypeCollection.
        /// </summary>
        /// <param name="obj">The TitleType to be added to the end of the TitleTypeCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public TitleType Add(TitleType obj)
        {
            // The TitleType is stored by reference.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type TitleType to the TitleTypeCollection. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public TitleType Add()
        {
            // Each call adds a new TitleType.
            return Add(new TitleType());
        }
        
        /// <summary>
        /// Inserts an element of type TitleType into the TitleTypeCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The TitleType to insert. The value can be null.</param>
        public void Insert(int index, TitleType obj)
        {
            // Valid indexes run from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type TitleType from the TitleTypeCollection.
        /// </summary>
        /// <param name="obj">The TitleType to remove from the TitleTypeCollection. The value can be null.</param>
        public void Remove(TitleType obj)
        {
            // A missing title is ignored.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public TitleType this[int index]
        {
            // The element must be a TitleType or null.
            get	{ return (TitleType) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of BackgroundRepeat
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class BackgroundRepeatCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type string to the end of the BackgroundRepeatCollection.
        /// </summary>
        /// <param name="obj">The string to be added to the end of the BackgroundRepeatCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public string Add(string obj)
        {
            // The string is stored unchecked.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Inserts an element of type string into the BackgroundRepeatCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The string to insert. The value can be null.</param>
        public void Insert(int index, string obj)
        {
            // An index equal to Count appends.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type string from the BackgroundRepeatCollection.
        /// </summary>
        /// <param name="obj">The string to remove from the BackgroundRepeatCollection. The value can be null.</param>
        public void Remove(string obj)
        {
            // Only the first equal string is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public string this[int index]
        {
            // The indexer reads only strings or null.
            get	{ return (string) base[index]; }
            set	{ base[index] = value; }
        }
    }
    /// <summary>
    /// Class version of KanatypeSensitivity
    /// </summary>
	[System.Serializable, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class KanatypeSensitivityCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds an element of type KanatypeSensitivity to the end of the KanatypeSensitivityCollection.
        /// </summary>
        /// <param name="obj">The KanatypeSensitivity to be added to the end of the KanatypeSensitivityCollection. The value can be null.</param>
        /// <returns>The value that has been added.</returns>
        public KanatypeSensitivity Add(KanatypeSensitivity obj)
        {
            // The enum value is boxed.
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Adds an element of type KanatypeSensitivity to the KanatypeSensitivityCollection object. This overloaded Add method provides easy initialization in cases 
        /// where no member fields need be explicitly defined.
        /// </summary>
        /// <returns>The value that has been added.</returns>
        public KanatypeSensitivity Add()
        {
            // Add() adds KanatypeSensitivity.True, which is an enum member and not the bool true.
            return Add(KanatypeSensitivity.True);
        }
        
        /// <summary>
        /// Inserts an element of type KanatypeSensitivity into the KanatypeSensitivityCollection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which value should be inserted.</param>
        /// <param name="obj">The KanatypeSensitivity to insert. The value can be null.</param>
        public void Insert(int index, KanatypeSensitivity obj)
        {
            // The index runs from 0 to Count.
            base.Insert(index, obj);
        }

        /// <summary>
        /// Removes the first occurrence of a specific element of type KanatypeSensitivity from the KanatypeSensitivityCollection.
        /// </summary>
        /// <param name="obj">The KanatypeSensitivity to remove from the KanatypeSensitivityCollection. The value can be null.</param>
        public void Remove(KanatypeSensitivity obj)
        {
            // Only the first equal value is removed.
            base.Remove(obj);
        }

        /// <summary>
        /// The element at the specified index.
        /// </summary>
        public KanatypeSensitivity this[int index]
        {
            // The cast requires a boxed KanatypeSensitivity.
            get	{ return (KanatypeSensitivity) base[index]; }
            set	{ base[index] = value; }
        }
    }
}
