/*
 * Aggregate functions that wrap an inner SQL expression in an aggregate, plus a keyed collection
 * that holds them. Each function exposes a caption, optional allowed and disallowed type groups
 * stored as hashtable sets, and two GetSQL paths. The public path takes its driver from
 * AdHocContext. The explicit INativeAggregateFunction path accepts a driver and a flag that skips
 * the time zone shift. SimpleAggregateFunction only wraps the expression in its function name.
 * StandardAggregateFunction delegates to the driver and adds time zone, boolean, money and
 * rounding handling. TimeSumAggregateFunction hands the whole job to the driver's time-sum method.
 */
#region

using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Toolkits;

#endregion

namespace Teltera.AdHoc
{
    /// <summary>
    /// Maps names to IAggregateFunction instances on top of NameObjectCollectionBase, which also
    /// keeps insertion order so that entries can be removed by index.
    /// </summary>
    [Serializable]
    public class AggregateFunctionCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// Keys are compared with CaseSensitiveEqualityComparer instead of the base class's default
        /// comparer, which ignores case.
        /// </summary>
        public AggregateFunctionCollection() : base(new CaseSensitiveEqualityComparer())
        {
        }

        /// <summary>
        /// Deserialization constructor that the base class's ISerializable support calls. Without
        /// it, serialized collections cannot be loaded.
        /// </summary>
        protected AggregateFunctionCollection(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// Reading a missing key returns null. Assigning adds the key if it is absent and replaces
        /// the existing value if it is present.
        /// </summary>
        public IAggregateFunction this[string key] {
            get {
                return (IAggregateFunction) BaseGet(key);
            }
            set {
                BaseSet(key, value);
            }
        }

        public string[] AllKeys {
            get {
                return BaseGetAllKeys();
            }
        }

        public Array AllValues {
            get {
                return BaseGetAllValues();
            }
        }

        public bool HasKeys {
            get {
                return BaseHasKeys();
            }
        }

        /// <summary>
        /// BaseAdd does not reject a duplicate key. It adds a second entry, and the indexer then
        /// returns only the first one.
        /// </summary>
        public void Add(string key, IAggregateFunction value)
        {
            BaseAdd(key, value);
        }

        public void Remove(string key)
        {
            BaseRemove(key);
        }

        public void Remove(int index)
        {
            BaseRemoveAt(index);
        }

        public void Clear()
        {
            BaseClear();
        }

        /// <summary>
        /// The key is found by a linear scan of AllKeys using string's default ordinal equality,
        /// not the collection's comparer. If the key exists, or createIfNotExists is true, BaseSet
        /// replaces or adds the value. Otherwise the call does nothing and reports nothing.
        /// </summary>
        public void Change(string key, IAggregateFunction value, bool createIfNotExists)
        {
            if (AllKeys.Cast<string>().Contains(key) || createIfNotExists) BaseSet(key, value);
        }
    }

    /// <summary>
    /// Renders as the plain call name(expression) and carries its own settable scalar flag and
    /// output type. It never consults the database driver.
    /// </summary>
    [Serializable]
    public class SimpleAggregateFunction : IAggregateFunction, INativeAggregateFunction
    {
        /// <summary>
        /// Starts as true, but every constructor chain ends in the six-argument constructor, which
        /// overwrites it with the negation of MiscToolkit.IsNativeTelteraType for this instance.
        /// </summary>
        private readonly bool isExternalClass = true;
        private SqlType outputType = SqlType.Unknown;

        public SimpleAggregateFunction(string function, string caption, SqlTypeGroup[] allowedTypeGroups,
            SqlTypeGroup[] disallowedTypeGroups, bool isGroup, bool isExtraFunction)
        {
            isExternalClass = !MiscToolkit.IsNativeTelteraType(this);
            this.function = function;
            this.caption = caption;
            this.isGroup = isGroup;
            this.isExtraFunction = isExtraFunction;
            // A null or empty array leaves the table null, which the property summaries treat as
            // no restriction. Otherwise each group becomes a key mapped to true, and a group
            // listed twice makes Hashtable.Add throw.
            if (allowedTypeGroups != null && allowedTypeGroups.Length > 0)
            {
                this.allowedTypeGroups = new Hashtable(allowedTypeGroups.Length);
                foreach (var stg in allowedTypeGroups)
                    this.allowedTypeGroups.Add(stg, true);
            }
            if (disallowedTypeGroups != null && disallowedTypeGroups.Length > 0)
            {
                this.disallowedTypeGroups = new Hashtable(disallowedTypeGroups.Length);
                foreach (var stg in disallowedTypeGroups)
                    this.disallowedTypeGroups.Add(stg, true);
            }
        }

        public SimpleAggregateFunction(string function, string caption, SqlTypeGroup[] allowedTypeGroups,
            bool isGroup, bool isExtraFunction) : this(function, caption, allowedTypeGroups, null, isGroup, isExtraFunction)
        {
        }

        public SimpleAggregateFunction(string function, string caption, bool isGroup, bool isExtraFunction) : this(
            function, caption, null, null, isGroup, isExtraFunction)
        {
        }

        public SimpleAggregateFunction(string function, string caption): this(function, caption, null, null, false, false)
        {
        }

        /// <summary>
        /// The name doubles as the caption; for example, new SimpleAggregateFunction("MAX") has
        /// Caption "MAX".
        /// </summary>
        public SimpleAggregateFunction(string function): this(function, function, null, null, false, false)
        {
        }

        #region Implementation of IAggregateFunction

        private string function;

        public string Function
        {
            get { return function; }
        }

        private bool _isScalar;
        public bool IsScalar
        {
            get { return _isScalar; }
            set { _isScalar = value; }
        }

        private string caption;

        public string Caption
        {
            get { return caption; }
        }

        private Hashtable allowedTypeGroups;
        
        /// <summary>
        /// Gets the list of type group, for which this function is alowed. Other functions are disallowed.
        /// If this property returns null, all functions are allowed.
        /// </summary>
        public Hashtable AllowedTypeGroups
        {
            get { return allowedTypeGroups; }
        }

        private Hashtable disallowedTypeGroups;
        
        /// <summary>
        /// Gets the list of type group, for which this function is disalowed. Other types are allowed.
        /// If this property returns null, no functions are disallowed.
        /// </summary>
        public Hashtable DisallowedTypeGroups
        {
            get { return disallowedTypeGroups; }
        }

        /// <summary>
        /// The driver and the time zone flag are ignored, so the result is the same as from the
        /// public GetSQL.
        /// </summary>
        string INativeAggregateFunction.GetSQL(string innerExpression, SqlType type, bool ignoreTimezoneOffset, Driver driver)
        {
            return GetSQL(innerExpression, type);
        }

        bool INativeAggregateFunction.IsExternalClass
        {
            get { return isExternalClass; }
        }

        /// <summary>
        /// Gets an SQL expression for this aggregate function.
        /// </summary>
        /// <param name="innerExpression">An inner SQL expression, on which the function is applied.</param>
        /// <param name="type">The type of the expression.</param>
        public string GetSQL(string innerExpression, SqlType type)
        {
            // The type is not used. With Function "MAX" and innerExpression "[Price]", the format
            // yields "MAX([Price])", with the name inserted exactly as stored.
            var name = Function;
            return String.Format("{1}({0})", innerExpression, name);
        }

        private bool isGroup;

        /// <summary>
        /// Gets a flag specifying whether this is a grouping function. For example, COUNT() and SUM() are grouping functions, a max of one record returned. 
        /// </summary>
        public bool IsGroup
        {
            get { return isGroup; }
        }

        private bool isExtraFunction;

        /// <summary>
        /// A request with false is accepted by any function. A request with true is accepted only
        /// when this function was built with isExtraFunction true. For example, calling it with
        /// true on an instance from the two-argument constructor returns false.
        /// </summary>
        public bool CompatibilityWithFunction(bool isExtraFunction)
        {
            // default function must have a "False" in this parameter -> return true
            if (!isExtraFunction)
                return true;

            return this.isExtraFunction;
        }

        /// <summary>
        /// Gets or sets the output type of the agregate function
        /// </summary>
        public SqlType OutputType
        {
            get { return outputType; }
            set { outputType = value; }
        }

        public bool IsExtraFunction
        {
            get { return isExtraFunction; }
        }

        /// <summary>
        /// A new empty array is allocated on every read, so any change made to the returned array
        /// is lost.
        /// </summary>
        public IFormatter[] Formatters
        {
            get { return new IFormatter[0]; }
        }

        #endregion
    }

    /// <summary>
    /// The list of standard aggregate functions.
    /// </summary>
    [Serializable]
    public class StandardAggregateFunction : IAggregateFunction, INativeAggregateFunction
    {
        private readonly bool isExternalClass = true;
        /// <summary>
        /// A single shared empty array is the default. Unlike in SimpleAggregateFunction, this
        /// Formatters property has a setter and can be replaced.
        /// </summary>
        private IFormatter[] formatters = new IFormatter[0];

        /// <summary>
        /// Selects the aggregate the driver renders. GetSqlInternal compares it against the SUM,
        /// SUM_DISTINCT, AVG, MAX and MIN keys to decide on casting and rounding.
        /// </summary>
        internal StandardAggregateFunctionKey FunctionKey {get; private set;}

        #region Implementation of IAggregateFunction

        /// <summary>
        /// Gets the aggregate function type that this instance represents.
        /// </summary>
        [Obsolete]
        public StandardAggregateFunctionType FunctionType
        {
            // Converts the key to a string and parses it as an enum member name, falling back to
            // None when no member matches.
            get { return TypeToolkit.ParseEnum<StandardAggregateFunctionType>((string)FunctionKey, StandardAggregateFunctionType.None); }
        }

        public string Caption { get; private set; }

        public bool IsScalar
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the list of type group, for which this function is alowed. Other functions are disallowed.
        /// If this property returns null, all functions are allowed.
        /// </summary>
        public Hashtable AllowedTypeGroups { get; private set; }

        /// <summary>
        /// Gets the list of type group, for which this function is disalowed. Other types are allowed.
        /// If this property returns null, no functions are disallowed.
        /// </summary>
        public Hashtable DisallowedTypeGroups { get; private set; }

        /// <summary>
        /// Main constructor; the other constructors reach it through
        /// StandardAggregateFunctionKey.Parse. Null or empty type group arrays leave the tables
        /// null, and a duplicate group makes Hashtable.Add throw.
        /// </summary>
        internal StandardAggregateFunction(StandardAggregateFunctionKey functionKey, string caption, SqlTypeGroup[] allowedTypeGroups,
                                           SqlTypeGroup[] disallowedTypeGroups, bool isGroup, SqlType outputType, bool isExtraFunction)
        {
            isExternalClass = !MiscToolkit.IsNativeTelteraType(this);
            FunctionKey = functionKey;
            Caption = caption;
            IsGroup = isGroup;
            OutputType = outputType;
            IsExtraFunction = isExtraFunction;
            if (allowedTypeGroups != null && allowedTypeGroups.Length > 0)
            {
                AllowedTypeGroups = new Hashtable(allowedTypeGroups.Length);
                foreach (var stg in allowedTypeGroups)
                    AllowedTypeGroups.Add(stg, true);
            }
            if (disallowedTypeGroups != null && disallowedTypeGroups.Length > 0)
            {
                DisallowedTypeGroups = new Hashtable(disallowedTypeGroups.Length);
                foreach (var stg in disallowedTypeGroups)
                    DisallowedTypeGroups.Add(stg, true);
            }
        }

        /// <summary>
        /// Maps the enum name to a key, using NONE when parsing fails. The shorter overloads below
        /// chain here with SqlType.Unknown as the output type and with null type groups or false
        /// flags where those are omitted.
        /// </summary>
        [Obsolete]
        public StandardAggregateFunction(StandardAggregateFunctionType functionType, string caption, SqlTypeGroup[] allowedTypeGroups,
                                         SqlTypeGroup[] disallowedTypeGroups, bool isGroup, SqlType outputType, bool isExtraFunction) :
           this(StandardAggregateFunctionKey.Parse(functionType.ToString(), StandardAggregateFunctionKey.NONE), caption, allowedTypeGroups, disallowedTypeGroups, isGroup, outputType, isExtraFunction)
        {

        }

        [Obsolete]
        public StandardAggregateFunction(StandardAggregateFunctionType functionType, string caption, SqlTypeGroup[] allowedTypeGroups,
                                         SqlTypeGroup[] disallowedTypeGroups, bool isGroup, bool isExtraFunction) : 
            this(functionType, caption, allowedTypeGroups, disallowedTypeGroups, isGroup, SqlType.Unknown, isExtraFunction)
        {
            
        }

        [Obsolete]
        public StandardAggregateFunction(StandardAggregateFunctionType functionType, string caption, SqlTypeGroup[] allowedTypeGroups,
                                         bool isGroup, bool isExtraFunction)
            : this(functionType, caption, allowedTypeGroups, null, isGroup, isExtraFunction)
        {
        }

        [Obsolete]
        public StandardAggregateFunction(StandardAggregateFunctionType functionType, string caption, bool isGroup, bool isExtraFunction)
            : this(functionType, caption, null, null, isGroup, isExtraFunction)
        {
        }

        [Obsolete]
        public StandardAggregateFunction(StandardAggregateFunctionType functionType, string caption)
            : this(functionType, caption, null, null, false, false)
        {
        }

        /// <summary>
        /// Builds the SQL in three stages: an optional time zone shift of the inner expression, a
        /// boolean cast for SUM, SUM_DISTINCT and AVG, and then the driver's aggregate call,
        /// rounded in some cases.
        /// </summary>
        private string GetSqlInternal(string innerExpression, SqlType type, bool ignoreTimezoneOffset, Driver driver )
        {
            var group = Utility.GetSqlTypeGroup(type);
            if (!ignoreTimezoneOffset)
            {
                // The shift applies to every function key whenever the expression's type is in the
                // DateTime group. The offset is multiplied by 60 and added in minutes, so an
                // offset of 2 adds 120 minutes, while an offset of 0 leaves the expression
                // unwrapped.
                if (@group == SqlTypeGroup.DateTime && AdHocSettings.TimeZoneOffset != 0)
                    innerExpression = driver.GetDateAdd(innerExpression, AdHocSettings.TimeZoneOffset * 60, "Minute");
            }

            if (FunctionKey == StandardAggregateFunctionKey.SUM || FunctionKey == StandardAggregateFunctionKey.SUM_DISTINCT ||
                FunctionKey == StandardAggregateFunctionKey.AVG)
            {
                // Booleans are cast to int so that SUM counts true values and AVG gives their
                // share. SUM returns early and skips the rounding applied below; AVG continues
                // to the arithmetic preparation.
                if (type == SqlType.Boolean)
                {
                    innerExpression = String.Format("CAST({0} AS int)", innerExpression);
                    if (FunctionKey != StandardAggregateFunctionKey.AVG)
                        return driver.GetAggregateFunction(FunctionKey, innerExpression);
                }
            }

            string sql;
            // AVG over any group other than Real is computed on a converted expression and then
            // rounded. On MSSQLDriver a Money expression is cast to money. Every other case goes
            // through the driver's PrepareForArithmeticOperation.
            if (FunctionKey == StandardAggregateFunctionKey.AVG && group != SqlTypeGroup.Real)
            {
                string result;
                if (group == SqlTypeGroup.Money && driver is MSSQLDriver)
                {
                    result = driver.GetAggregateFunction(FunctionKey, String.Format("CAST({0} AS money)", innerExpression));
                }
                else
                    result = driver.GetAggregateFunction(FunctionKey, driver.PrepareForArithmeticOperation(innerExpression));
                sql = driver.GetNumericColumnRoundSQL(result);
            }
            else
            {
                sql = driver.GetAggregateFunction(FunctionKey, innerExpression);
                // && binds tighter than ||, so SUM, SUM_DISTINCT and AVG are always rounded here;
                // AVG only reaches this branch for Real. MAX and MIN are rounded only for Real,
                // and any other key returns the driver's SQL unchanged.
                if (FunctionKey == StandardAggregateFunctionKey.SUM ||
                    FunctionKey == StandardAggregateFunctionKey.SUM_DISTINCT ||
                    FunctionKey == StandardAggregateFunctionKey.AVG ||
                    (FunctionKey == StandardAggregateFunctionKey.MAX ||
                    FunctionKey == StandardAggregateFunctionKey.MIN) &&
                    group == SqlTypeGroup.Real)
                {
                    sql = driver.GetNumericColumnRoundSQL(sql);
                }
            }
            return sql;

        }

        string INativeAggregateFunction.GetSQL(string innerExpression, SqlType type, bool ignoreTimezoneOffset, Driver driver)
        {
            // A null driver falls back to AdHocContext.Driver, so callers may pass a specific
            // driver or none.
            return GetSqlInternal(innerExpression, type, ignoreTimezoneOffset, driver ?? AdHocContext.Driver);
        }

        bool INativeAggregateFunction.IsExternalClass
        {
            get { return isExternalClass; }
        }

        /// <summary>
        /// Gets an SQL expression for this aggregate function.
        /// </summary>
        /// <param name="innerExpression">An inner SQL expression, on which the function is applied.</param>
        /// <param name="type">The type of the expression.</param>
        public string GetSQL(string innerExpression, SqlType type)
        {
            // Always applies the time zone shift and uses the context driver. A caller that must
            // skip the shift or target another driver has to go through the
            // INativeAggregateFunction overload.
            return GetSqlInternal(innerExpression, type, false, AdHocContext.Driver);
        }

        public bool IsGroup { get; private set; }

        /// <summary>
        /// Follows the same rule as SimpleAggregateFunction, with IsExtraFunction set once in the
        /// constructor.
        /// </summary>
        public bool CompatibilityWithFunction(bool isExtraFunction)
        {
            // default function must have "False" in this parameter -> return true
            if (!isExtraFunction)
                return true;

            return IsExtraFunction;
        }

        /// <summary>
        /// Gets the output type of the agregate function
        /// </summary>
        public SqlType OutputType { get; private set; }

        public bool IsExtraFunction { get; private set; }

        public IFormatter[] Formatters
        {
            get { return formatters; }
            set { formatters = value; }
        }

        #endregion
    }

    /// <summary>
    /// A sum over time values, rendered entirely by the driver's GetTimeSum. It always reports
    /// itself as an extra function and not a grouping one, with output type Time.
    /// </summary>
    [Serializable]
    public class TimeSumAggregateFunction : IAggregateFunction, INativeAggregateFunction
    {
        private bool isExternalClass = true;

        private Hashtable _allowedTypeGroups;
        private Hashtable _disallowedTypeGroups;
        private IFormatter[] _formatters;

        public TimeSumAggregateFunction()
        {
            isExternalClass = !MiscToolkit.IsNativeTelteraType(this);
            // Only the Time group is allowed and Other is disallowed. These tables are fixed in
            // the constructor instead of being taken from arguments.
            _allowedTypeGroups = new Hashtable { { SqlTypeGroup.Time, true } };
            _disallowedTypeGroups = new Hashtable { { SqlTypeGroup.Other, true } };
            _formatters = new IFormatter[0];
        }

        #region Implementation of IAggregateFunction

        public Hashtable AllowedTypeGroups
        {
            get { return _allowedTypeGroups; }
        }

        public Hashtable DisallowedTypeGroups
        {
            get { return _disallowedTypeGroups; }
        }

        public string Caption
        {
            get
            {
                // The caption is looked up in ManagedResources under "Sum" on every read and is
                // not cached.
                return ManagedResources.Instance["Sum"];
            }
        }

        public bool IsScalar
        {
            get { return false; }
        }

        /// <summary>
        /// The SQL type and the time zone flag never reach this method, so nothing is shifted, cast
        /// or rounded before the driver call.
        /// </summary>
        private string GetSqlInternal(string innerExpression, Driver driver) 
        {
            return driver.GetTimeSum(innerExpression);
        }

        string INativeAggregateFunction.GetSQL(string innerExpression, SqlType type, bool ignoreTimezoneOffset, Driver driver)
        {
            return GetSqlInternal(innerExpression, driver ?? AdHocContext.Driver);
        }

        bool INativeAggregateFunction.IsExternalClass
        {
            get { return isExternalClass; }
        }

        /// <summary>
        /// Gets an SQL expression for this aggregate function.
        /// </summary>
        /// <param name="innerExpression">An inner SQL expression, on which the function is applied.</param>
        /// <param name="type">The type of the expression.</param>
        public string GetSQL(string innerExpression, SqlType type)
        {
            return GetSqlInternal(innerExpression, AdHocContext.Driver);
        }

        public bool IsGroup
        {
            get { return false; }
        }

        /// <summary>
        /// Accepts both requests, whereas the other two function classes refuse a true request
        /// unless they were built as extra functions.
        /// </summary>
        public bool CompatibilityWithFunction(bool isExtraFunction)
        {
            return true;
        }
        /// <summary>
        /// Gets the output type of the agregate function
        /// </summary>
        public SqlType OutputType
        {
            get { return SqlType.Time; }
        }

        public bool IsExtraFunction
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the same empty array created in the constructor on every read; there is no
        /// setter.
        /// </summary>
        public IFormatter[] Formatters
        {
            get { return _formatters; }
        }

        #endregion
    }
}
