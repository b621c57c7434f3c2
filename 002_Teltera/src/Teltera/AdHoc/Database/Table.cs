/*
 * Holds the metadata of one data source: name, schema, type, columns and parent. It serves two
 * extra purposes. For a stored procedure with no columns yet, the first read of Columns asks the
 * driver for its metadata and builds the columns from it. For virtual tables, the owner,
 * visibility string and per-subject rules stored by SetVirtualVisibilityData are checked by
 * IsAvailableTo. The cached rule lookup is not serialized and is rebuilt on demand from the
 * serialized arrays.
 */
using System;
using System.Collections;
using Teltera.AdHoc.Toolkits;

namespace Teltera.AdHoc.Database
{
	[Serializable]
	public class Table : IDataSource
	{
		internal bool Virtual;

		[NonSerialized()] internal string NameWithoutAliasLower;
		[NonSerialized()] internal string SchemaLower;

		#region Obsolete

		private Table parent;

		#endregion Obsolete

		private string parentName;

		private string parentSchema;

		private string name;
		
		private string schema;

		private TableType type;

		private string userName;

		private string visibility;

		/// <summary>
		/// visibilitySubjects and visibilityRules are parallel arrays: the rule at index i applies
		/// to the subject at index i.
		/// </summary>
		private string[] visibilitySubjects;

		private string[] visibilityRules;

		internal string VirtualQuery="";

		private ColumnCollection columns=new ColumnCollection();

		[NonSerialized] private Hashtable tableVisibilityHash;

		private Hashtable TableVisibilityHash
		{
			get
			{
				// Returns null when either array is missing or their lengths differ, which
				// IsAvailableTo treats as no restriction.
				if (visibilitySubjects == null || visibilityRules == null || visibilitySubjects.Length != visibilityRules.Length)
					return null;

				if (tableVisibilityHash == null)
				{
					tableVisibilityHash = new Hashtable();
					for (var i = 0; i < visibilitySubjects.Length; i++)
					{
						// If a subject appears twice, the first rule wins.
						if(!tableVisibilityHash.ContainsKey(visibilitySubjects[i]))
							tableVisibilityHash.Add(visibilitySubjects[i], visibilityRules[i]);
					}
				}
				return tableVisibilityHash;
			}
		}

		// Kept for backward compatibility
		[Obsolete("Use ParentSchema and ParentName instead")]
		public Table Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		/// <summary>
		/// Empty strings are stored as null, so callers only need to test for null.
		/// </summary>
		public string ParentName { get { return parentName; } set { parentName = string.IsNullOrEmpty(value) ? null : value; } }
		public string ParentSchema { get { return parentSchema; } set { parentSchema = string.IsNullOrEmpty(value) ? null : value; } }

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		public string Schema
		{
			get { return schema; }
			set { schema = value; }
		}

		public string Package { get; set; }

		/// <summary>
		/// For schema "dbo" and name "Orders" this gives "[dbo].[Orders]". This is the key form
		/// used by TableCollection and by the stored-procedure lookup.
		/// </summary>
		public string FullName => $"[{Schema}].[{Name}]";
		
		public string SqlName => AdHocContext.Driver.GetSqlName(this);
		
		public TableType Type
		{
			get { return type; }
			set { type = value; }
		}
		internal ColumnCollection RealColumns
		{
			get
			{
				// Sets the back reference each time the collection is handed out, so the
				// collection always points to this table.
				columns.Table = this;
				return columns;
			}
		}

		public void AssignColumns(ColumnCollection colCol)
		{
			columns = colCol;
			columns.Table = this;
			for (int i = 0; i < columns.Count; i++)
				columns[i].Table = this;
		}

		public ColumnCollection Columns
		{
			get
			{
				// Loads stored-procedure columns only on first use, when none are present yet.
				if (Type == TableType.StoredProcedure && columns.Count == 0)
				{
					StoredProcedure sp = AdHocContext.Driver.PullSpMetadataForcibly(FullName);
					if (sp == null)
					{
						Log.WriteError("Failed to pull lazily metadata for stored procedure " + FullName, null);
						// The empty collection is returned but not kept, so the next read tries
						// the pull again.
						return new ColumnCollection();
					}
					AssignColumns(DatabaseToolkit.GenerateColumnsFromSp(sp));
					Package = sp.Package;
				}
				columns.Table = this;
				return columns;
			}
		}

		internal void SetVirtualVisibilityData(string uName, string visStr, Hashtable visRules)
		{
			userName = uName;
			visibility = visStr;
			// Copies the Hashtable into the two arrays in its enumeration order, turning each rule
			// value into a string.
			visibilitySubjects = new string[visRules.Count];
			visibilityRules = new string[visRules.Count];
			int i = 0;
			foreach (string k in visRules.Keys)
			{
				visibilitySubjects[i] = k;
				visibilityRules[i] = visRules[k].ToString();
				i++;
			}
		}

		internal bool IsAvailableTo(bool checkUserPermission, string currentUserName, bool currentUserIsAdmin, string[] currentUserRoles)
		{
			// Non-virtual tables, and calls that skip permission checks, are always allowed.
			if (!Virtual || !checkUserPermission)
				return true;

			Hashtable rules = TableVisibilityHash;

			if (rules == null)
				return true;

			Hashtable allowedFor = new Hashtable();

			// When there are rules, a subject with any rule other than "None" is allowed. The
			// owner and admins always pass. A role passes only if its own rule is not "None".
			// Otherwise an "Everyone" rule other than "None" decides.
			if (rules.Count > 0)
			{
				foreach (string key in rules.Keys)
					if (rules[key].ToString() != "None")
						allowedFor[key] = key;
				if (userName == currentUserName || currentUserIsAdmin)
					return true;
				if (allowedFor.Contains(currentUserName))
					return true;
				foreach (string currentObj in currentUserRoles)
					if (allowedFor.Contains(currentObj) && rules[currentObj].ToString() != "None")
						return true;
				return allowedFor.Contains("Everyone") && (string) rules["Everyone"] != "None";
			}
			else
			{
				// Without rules, a comma-separated visibility such as "Sales,HR" lists allowed
				// names. A role "HR" then passes through the role loop.
				if (visibility.IndexOf(",", StringComparison.Ordinal) != -1)
				{
					string[] visObjs = visibility.Split(',');
					foreach (string visRole in visObjs)
						allowedFor[visRole] = allowedFor;
				}
				// A table with an empty owner name is visible to everyone.
				if (userName == "" || currentUserIsAdmin)
					return true;
				if (allowedFor.Contains(currentUserName))
					return true;
				switch (visibility)
				{
				case "Everyone":
					return true;
				case "OnlyMe":
					return userName == currentUserName;
				}
				foreach (string role in currentUserRoles)
				{
					// A single role name without commas is never split, so it is matched here
					// through Equals.
					if (visibility.Equals(role) || allowedFor.Contains(role))
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Creates a table
		/// </summary>
		/// <param name="name">name</param>
		/// <param name="schema">schema</param>
		/// <param name="type">type</param>
		public Table(string name, string schema,TableType type)
		{
			Name=name;
			Schema=schema;
			Type=type;
		}
		
		public Table(string name, string schema):
			this(name,schema,TableType.Table){}

		public Table(string name, TableType type):
			this(name, "dbo",type){}

		public Table(string name):
			this(name, "dbo",TableType.Table){}

	} // class Table
}
