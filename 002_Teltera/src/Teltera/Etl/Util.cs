namespace Teltera.Etl
{
	using System;
	using System.Text;
	using System.Data;
    using System.Web;
    using System.Web.UI.WebControls;
	using System.Data.SqlClient;
	using Teltera.AdHoc;

	/// <summary>
	/// Summary description for Util.
	/// </summary>
	public class Util
	{
		private static string roleDB = "";

		/// <summary>
		/// Constructor
		/// </summary>
		public Util()
		{
		}

		/// <summary>
		/// Gets or sets acutal role db
		/// </summary>
		public static string RoleDB
		{
			set 
			{
				roleDB = value;
			}
			get 
			{
				return roleDB;			
			}
		}

		/// <summary>
		/// Doubles single quotes so a value can be placed inside a SQL string literal
		/// </summary>
		/// <param name="value">value to escape</param>
		/// <returns>escaped value</returns>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Gets the user id for a user
		/// </summary>
		/// <param name="uname">User name of the user</param>
		/// <returns>the userid for the user</returns>
		public static string GetUserID(string uname)
		{
			string userid = "T_";
			userid += uname.Replace(".", "_").Replace("@", "_");
			return userid;

		}

		/// <summary>
		/// Sets the global visual data sources.
		/// </summary>
        private static void SetGlobalVisualTables()
		{
			System.Array dataSources;
			int count;
			
			dataSources = (System.Array)System.Array.CreateInstance(typeof(string), AdHocContext.Driver.DatabaseSchema.Tables.Count);

			count = 0;
            foreach (Teltera.AdHoc.Database.Table table in AdHocContext.Driver.DatabaseSchema.Tables)
			{
				dataSources.SetValue(table.Name, count);
				count++;
			}
            AdHocSettings.VisibleDataSources = (string[])dataSources;
		}

		/// <summary>
		/// Helper function to expand datatable to array
		/// </summary>
		/// <param name="dtc">DataTable to expand</param>
		/// <returns>array from datatable</returns>
		private static string[] getValues(DataTable dtc)
		{
			int rowcount = dtc.Rows.Count;
			int i = 0;
			string[] arr;
			System.Array retarr;

			if(rowcount == 0)
			{
				return new string[]{"NODATASOURCES"};;
			}
			else
			{
				try
				{
					retarr = System.Array.CreateInstance(typeof(string), dtc.Rows.Count );
					foreach(DataRow dr in dtc.Rows)
					{
						retarr.SetValue(dr[0].ToString(),i);
						i++;
					}
					arr = (string [])retarr;
					return arr;
				}
				catch
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Inserts a new datasource into the datasource table
		/// </summary>
		/// <param name="datasource">datasource to insert</param>
		/// <param name="lic">ListItemCollection for roles</param>
		public static void InsertDatasource(String datasource, ListItemCollection lic)
		{
			StringBuilder sqlstr = new StringBuilder();
			bool uni = false;
			if(lic != null)
			{
				foreach(ListItem li in lic)
				{
					if(li.Value == "-1")
					{
						uni = true;
					}
				}
			}
			sqlstr.Append("Delete from ");
			sqlstr.AppendFormat("[{0}].[dbo].[DataSource] ", RoleDB);
			sqlstr.AppendFormat("where datasource = '{0}'",EscapeSql(datasource));

			sqlstr.AppendFormat("INSERT INTO [{0}].[dbo].[DataSource] (DataSource,AdminOnly,UserID,UserName) ",RoleDB);
            sqlstr.AppendFormat("values ('{0}',{1},{2},'{3}') ", EscapeSql(datasource), uni ? 1 : 0, 1, EscapeSql(AdHocSettings.CurrentUserName));
            AdHocContext.Driver.ExecuteNonQueryRW(sqlstr.ToString());
		}

		/// <summary>
		///	 This function updates the roledatasource table, removes all data from the table for the 
		///  specific data source and then adds all the roles for the specified data source
		/// </summary>
		/// <param name="datasource">datasource to update roles for</param>
		/// <param name="lic">ListItemCollection roles for the data source</param>
		public static void UpdateDatasourceRole(string datasource, ListItemCollection lic)
		{
			StringBuilder sqlstr1 = new StringBuilder();
			StringBuilder rolestr = new StringBuilder();

			sqlstr1.AppendFormat("Delete [{0}].[dbo].RoleDataSource " ,RoleDB);
			sqlstr1.AppendFormat("from [{0}].[dbo].Datasource d ", RoleDB);
      sqlstr1.Append("where RoleDataSource.DataSourceID = d.datasourceid ");
			sqlstr1.AppendFormat("and d.datasource = '{0}' " ,EscapeSql(datasource));

			if(lic != null)
			{
				foreach(ListItem li in lic)
				{
					if(li.Value != "0")
					{
						rolestr.AppendFormat("insert into [{0}].[dbo].RoleDataSource (AccountID,DatasourceID,RoleID) ",RoleDB);
						rolestr.AppendFormat("select d.AccountID,d.datasourceid,r.roleid from [{0}].[dbo].Datasource d, [{0}].[dbo].Role r ",RoleDB);
						rolestr.AppendFormat("where r.roleid = '{0}' and d.datasource='{1}' ",EscapeSql(li.Value),EscapeSql(datasource));
					}
				}
			}
            AdHocContext.Driver.ExecuteNonQueryRW(string.Format("{0} {1}",sqlstr1.ToString(), rolestr.ToString()));
		}
		
		/// <summary>
		/// This function checks to see if any new tables/views or data sources are in the DB that 
		/// do not have datasource records (ie it will insert any new DBO tables)
		/// </summary>
        public static void UpdateDatasources()
		{
			SqlConnection cn = new SqlConnection(AdHocSettings.SqlServerConnectionString);
			SqlCommand cmd = new SqlCommand();
			StringBuilder sqlstrdb = new StringBuilder();

			sqlstrdb.AppendFormat("INSERT INTO [{0}].[dbo].[DataSource] (DataSource,AdminOnly,UserID,UserName) ",RoleDB);
			sqlstrdb.AppendFormat("SELECT sysobjects.name AS DataSource,1,1,'{0}' AS AdminOnly FROM sysobjects ", EscapeSql(AdHocSettings.CurrentUserName));
			sqlstrdb.AppendFormat("LEFT JOIN [{0}].[dbo].[DataSource] ",RoleDB);
			sqlstrdb.Append("ON sysobjects.name=DataSource.DataSource ");
			sqlstrdb.Append("WHERE (type ='U' or type = 'V') AND DataSource.DataSource IS NULL ");
			sqlstrdb.Append("AND sysobjects.name NOT IN ('Report','RoleDataSource','sysdiagrams', ");
			sqlstrdb.Append("'RoleReport','Views','Accounts','Cardscan','Cards','Users','Themes', ");
			sqlstrdb.Append("'RoleUser','Category','Role','DataSource','Filter','Joins','RoleFilter', ");
			sqlstrdb.Append("'RoleCategory','FieldAlias','Responses') ");

			try
			{
				cmd.CommandText = sqlstrdb.ToString();
				cmd.Connection = cn;
				cmd.CommandType = CommandType.Text;
				cn.Open();
				cmd.ExecuteNonQuery();
			}
			catch
			{}
			finally
			{
				cn.Close();
			}
            AdHocContext.Driver.InvalidateSchemaCache();
		}

		/// <summary>
		/// Sets all the default values if the DB has them
		/// </summary>
		public static void SetFieldAlias()
		{
			AdHocSettings.FieldAliases.Clear();
            StringBuilder sqlstrdb = new StringBuilder();
            sqlstrdb.AppendFormat("select field,alias from  [{0}].[dbo].[FieldAlias] where hidden = 0  ", RoleDB);
            DataSet ds = AdHocContext.Driver.ExecuteDataSet(sqlstrdb.ToString(), true);
            if (ds != null)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    AdHocSettings.FieldAliases[dr["field"].ToString()] = dr["alias"].ToString();
                }
            }

			HideFields();
		}

		/// <summary>
		/// Sets all the hidden fields if the DB has them
		/// </summary>
		public static void HideFields()
		{
            AdHocSettings.FieldsRegex = "";
			StringBuilder sqlstrdb = new StringBuilder();
			sqlstrdb.AppendFormat("select field from  [{0}].[dbo].[FieldAlias] where hidden = 1  ",RoleDB);
            System.Data.DataSet ds = AdHocContext.Driver.ExecuteDataSet(sqlstrdb.ToString(), true);
			if(ds != null)
			{
				sqlstrdb.Remove(0,sqlstrdb.Length);
				string[] sarr = getValues(ds.Tables[0]);
				for(int i = 0; i < sarr.Length; i++)
				{
					sqlstrdb.AppendFormat("{0}|",sarr[i]);
				}

				if(sqlstrdb.Length > 0)
				{
					sqlstrdb.Remove(sqlstrdb.Length-1,1);
                    AdHocSettings.FieldsRegex = sqlstrdb.ToString();
				}
			} 
		}

		/// <summary>
		/// Returns an array of roles for the user in the paramater
		/// </summary>
		/// <param name="username">user name of the user</param>
		/// <returns></returns>
		public static string[] GetRoles(string username)
		{
				StringBuilder sqlstrroles = new StringBuilder();
				sqlstrroles.AppendFormat("select r.Name from [{0}].[dbo].[role] r,[{0}].[dbo].[users] u,[{0}].[dbo].[roleuser] ru ",RoleDB);
				sqlstrroles.Append("where r.roleid = ru.roleid and ");
				sqlstrroles.Append("ru.userid = u.userid and ");
				sqlstrroles.AppendFormat("u.email = '{0}' ",EscapeSql(username));

				return GetDataArray(sqlstrroles.ToString());
		}

		/// <summary>
		/// Parses a filter to check for {username} {useremail} and executes queries with it 
		/// returning an array of strings.  If the queries in the value field are not a select query 
		/// this function will just return the paramater
		/// </summary>
		/// <param name="filtervalue">Value to parse and execute</param>
		/// <returns>string array of all filters</returns>
		public static string[] ParseFilter(string filtervalue)
		{
			string filter;
			if(filtervalue.ToLower().StartsWith("select"))
			{
				filter = filtervalue.ToLower().Replace("{useremail}",EscapeSql(HttpContext.Current.Session["UserID"].ToString())).Replace("{roles}","roles");
				filter = filter.Replace("{username}",EscapeSql(HttpContext.Current.Session["UserName"].ToString()));
				return GetDataArray(string.Format("use {0} {1}",RoleDB,filter));
			}
			else
			{
				return new string[]{filtervalue};
			}
		}

		/// <summary>
		/// Sets all the filter values in the filters table, does not set any queries
		/// </summary>
		public static void SetFilters()
		{
            if (AdHocSettings.CurrentUserIsAdmin)
            {
                AdHocSettings.HiddenFilters.Clear();
                return;
            }

			StringBuilder sqlstr = new StringBuilder();
			sqlstr.AppendFormat("Select Field,Value from  [{0}].[dbo].[filter]",RoleDB);
			System.Data.DataSet ds = AdHocContext.Driver.ExecuteDataSet(sqlstr.ToString());
			if(ds != null)
			{
				foreach(System.Data.DataRow dr in ds.Tables[0].Rows)
				{
					string[] arr = ParseFilter(dr["Value"].ToString());
					if(arr != null && arr.Length > 0)
					{
                        AdHocSettings.HiddenFilters[dr["Field"].ToString()] = arr;
					}
				}
			}
		}

		/// <summary>
		/// Sets all the visible tables based on the users role
		/// </summary>
		public static void SetVisibleDataSources()
		{
			string userid = GetUserID(AdHocSettings.CurrentUserName);

			StringBuilder sqlstr = new StringBuilder();

			StringBuilder sqlstrdb = new StringBuilder();
			StringBuilder sqlstrdb2 = new StringBuilder();

			if(AdHocSettings.CurrentUserIsAdmin)
			{
				sqlstr.Append("select sysobjects.name As name, 1 as AdminOnly from sysobjects ");
				sqlstr.AppendFormat("Left Join [{0}].[dbo].[DataSource]  ",RoleDB);
				sqlstr.Append("ON sysobjects.name = DataSource.DataSource ");
				sqlstr.Append("WHERE (type ='U' or type = 'V') ");
				sqlstr.Append("AND sysobjects.name NOT IN ('Report','RoleDataSource','sysdiagrams', ");
				sqlstr.Append("'RoleReport','Views','Accounts','Cardscan','Cards','Users','Themes', ");
				sqlstr.Append("'RoleUser','Category','Role','DataSource','Filter','Joins','RoleFilter', ");
				sqlstr.Append("'RoleCategory','FieldAlias','Responses') ");
			}
			else
			{
				sqlstrdb.AppendFormat("select distinct ds.datasource from [{0}].[dbo].[datasource] ds , [{0}].[dbo].[roledatasource] rds , ",RoleDB);
				sqlstrdb.AppendFormat("[{0}].[dbo].[roleuser] ru , [{0}].[dbo].[users] u ",RoleDB);
				sqlstrdb.Append("where ds.datasourceid = rds.datasourceid  ");
				sqlstrdb.AppendFormat("and rds.roleid = ru.roleid and ru.userid = u.userid and u.email = '{0}' ",EscapeSql(HttpContext.Current.Session["UserID"].ToString())  );

				sqlstrdb2.AppendFormat("select distinct datasource from [{0}].[dbo].[datasource] ",RoleDB);
				sqlstrdb2.AppendFormat("where datasourceid not in (select distinct datasourceid from [{0}].[dbo].[roledatasource])  ",RoleDB);


				sqlstr.Append("select sysobjects.name As name, 1 as AdminOnly from sysobjects ");
				sqlstr.AppendFormat("Left Join [{0}].[dbo].[DataSource]  ",RoleDB);
				sqlstr.Append("ON sysobjects.name = DataSource.DataSource ");
				sqlstr.AppendFormat("WHERE (type ='U' or type = 'V') and  ( username = '{0}' ",EscapeSql(AdHocSettings.CurrentUserName));
				sqlstr.AppendFormat("or sysobjects.name in ({0}) " ,sqlstrdb.ToString());
				sqlstr.AppendFormat("or (adminonly=0 and sysobjects.name in ({0})) ) ",sqlstrdb2.ToString());
				sqlstr.Append("AND sysobjects.name NOT IN ('Report','RoleDataSource','sysdiagrams', ");
				sqlstr.Append("'RoleReport','Views','Accounts','Cardscan','Cards','Users','Themes', ");
				sqlstr.Append("'RoleUser','Category','Role','DataSource','Filter','Joins','RoleFilter', ");
				sqlstr.Append("'RoleCategory','FieldAlias','Responses') ");

			}
			SqlConnection cn = new SqlConnection(AdHocSettings.SqlServerConnectionString);
			SqlDataAdapter dsa = new SqlDataAdapter(sqlstr.ToString(),cn);
			DataTable dtc = new DataTable();
			dsa.Fill(dtc);
            AdHocSettings.VisibleDataSources = new string[] { "" };
            AdHocSettings.VisibleDataSources = getValues(dtc);
     		
		}

		/// <summary>
		/// Executes a query and expands its first column to an array
		/// </summary>
		/// <param name="sqlquery">query to execute</param>
		/// <returns>string array from the data table</returns>
		public static string[] GetDataArray(string sqlquery)
		{
			int i = 0;

            System.Data.DataSet dtc = AdHocContext.Driver.ExecuteDataSet(sqlquery);
			System.Array retarr;
			try
			{
				retarr = System.Array.CreateInstance(typeof(string), dtc.Tables["Table"].Rows.Count );
				foreach(DataRow dr in dtc.Tables["Table"].Rows)
				{
					retarr.SetValue(dr[0].ToString(),i);
					i++;
				}
				return (string [])retarr;
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Executes a non query with a sqlstring given the connection string
		/// </summary>
		/// <param name="sql">sql string to execute</param>
		/// <param name="SqlConnectionString">connection string to the DB</param>
		public static void ExecuteNonQuery(string sql,string SqlConnectionString)
		{
			SqlConnection cn = new SqlConnection(SqlConnectionString);
			SqlCommand cmd = new SqlCommand(sql,cn);
			try
			{
				cn.Open();
				cmd.ExecuteNonQuery();

			}
			catch{ throw; }
			finally
			{
				cn.Close();
			}
		}
	}
}
