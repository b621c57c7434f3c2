namespace Teltera.Etl
{
	using System;
	using System.Web;
	using System.Collections;

	/// <summary>
	/// ETL session holding results
	/// </summary>
	public class EtlReportSet
	{
		/// <summary>
		/// Holds the data 
		/// </summary>
		private System.Array reportData;

		/// <summary>
		/// Column type info
		/// </summary>
		private System.Array reportTypes;

		/// <summary>
		/// Column name info
		/// </summary>
		private System.Array reportColumnNames;

		/// <summary>
		/// This sets the class store name to be the database name.
		/// </summary>
		private string dataSourceName;

		private FieldCollection fields;

		/// <summary>
		/// Sets the name of the data source.
		/// </summary>
		public string DataSourceName
		{
			get
			{
				return dataSourceName;
			}
			set
			{
				dataSourceName = value.Replace(' ', '_');
			}
		}

		/// <summary>
		/// Stored results
		/// </summary>
		public System.Array ReportData
		{
			get
			{
				return reportData;
			}
			set
			{
				reportData = value;
			}
		}

		/// <summary>
		/// Storred types
		/// </summary>
		public System.Array ReportColumnTypes
		{
			get
			{
				return reportTypes;
			}
			set
			{
				reportTypes = value;
			}
		}

		/// <summary>
		/// Stored names
		/// </summary>
		public System.Array ReportColumnNames
		{
			get
			{
				return reportColumnNames;
			}
			set
			{
				reportColumnNames = value;
			}
		}

		public FieldCollection Fields
		{
			get
			{
				return fields;
			}
			set
			{
				fields = value;
			}
		}

		/// <summary>
		/// Constructor for EtlReportSet
		/// </summary>
		/// <param name="dataSourceName">Name of the data source</param>
		/// <param name="reportData">Report data</param>
		/// <param name="reportTypes">Array of report column types</param>
		/// <param name="reportColumnNames">Array of report column names</param>
		public EtlReportSet(string dataSourceName, System.Array reportData, System.Array reportTypes, System.Array reportColumnNames)
		{
			DataSourceName = dataSourceName;
			ReportData = reportData;
			ReportColumnTypes = reportTypes;
			ReportColumnNames = reportColumnNames;
		}

		/// <summary>
		/// Constructor for EtlReportSet
		/// </summary>
		/// <param name="dataSourceName">Name of the data source</param>
		/// <param name="fc">Field collection</param>
		/// <param name="reportData">Report data</param>
		public EtlReportSet(string dataSourceName, FieldCollection fc, System.Array reportData)
		{
			DataSourceName = dataSourceName;
			Fields = fc;
			ReportData = reportData;
		}

		/// <summary>
		/// Constructor for EtlReportSet
		/// </summary>
		/// <param name="dataSourceName">Name of the data source</param>
		public EtlReportSet(string dataSourceName)
		{
			DataSourceName = dataSourceName;
			ReportData = null;
			ReportColumnTypes = null;
			ReportColumnNames = null;
		}

		/// <summary>
		/// Constructor for EtlReportSet
		/// </summary>
		public EtlReportSet()
		{
			DataSourceName = "";
			ReportData = null;
			ReportColumnTypes = null;
			ReportColumnNames = null;
		}
	}

	[Serializable()]
	public class EtlReportSetCollection
	{
		private Hashtable hashtable = new Hashtable();

		public void Add(string key, EtlReportSet value)
		{
			if(key == null || key == "")
			{
				throw new ArgumentException("Key cannot be null or empty string.", "key");
			} 

			this.hashtable.Add(key, value);
		}

		public bool ContainsKey(string key)
		{
			return this.hashtable.ContainsKey(key);
		}

		public bool ContainsKey(EtlReportSet value)
		{
			return this.hashtable.ContainsValue(value);
		}

		public void Clear()
		{
			this.hashtable.Clear();
		}

		public void Remove(string key)
		{			
			if(key == null || key == "")
			{
				throw new ArgumentException("Key cannot be null or empty string.", "key");
			}
			this.hashtable.Remove(key);
		}

		public EtlReportSet this[string key] 
		{
			get
			{
				return (EtlReportSet)this.hashtable[key];
			}
			set
			{
				if(key == null || key == "")
				{
					throw new ArgumentException("Key cannot be null or empty string.", "key");
				}
				this.hashtable[key] = value;
			}
		}

		public int Count
		{
			get
			{
				return this.hashtable.Count;
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			return this.hashtable.GetEnumerator();
		}

		public ICollection Keys
		{
			get
			{
				return this.hashtable.Keys;
			}		
		}

		public ICollection Values
		{
			get
			{
				return this.hashtable.Values;
			}
		}
	}

	public class FieldCollection : ArrayList 
	{
		public int Add(Field value)
		{
			return base.Add(value);
		}
	}

	public class Field
	{
		private string name;
		private string type;
		private int size;
		
		public string Name
		{
			get
			{ 
				return this.name; 
			}

			set
			{
				this.name = value; 
			}
		}

		public string Type
		{
			get
			{ 
				return this.type; 
			}

			set
			{
				this.type = value; 
			}
		}

		public int Size
		{
			get
			{ 
				return this.size; 
			}

			set
			{
				this.size = value; 
			}
		}

		public Field(string name, string type, int size)
		{
			Name = name;
			Type = type;
			Size = size;
		}

		public Field()
		{

		}
	}
}
