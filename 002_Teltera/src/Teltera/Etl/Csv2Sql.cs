/*
 * Turns tabular text into a SQL Server table. It guesses a SQL type for each column from sample
 * values, drops any existing table of the same name, creates the table with one column per usable
 * field, then loads the rows through a SqlDataAdapter. Callers set ConnectionString and either
 * EtlRS for CreateTableFromReportSet, or Csv and TableName for CreateTable, before calling. Type
 * detection and value parsing both use the culture of the browser's first listed language, so they
 * need a live HttpContext. A value that fails to parse as its column's type is stored as NULL.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;
using Teltera.AdHoc;




namespace Teltera.Etl
{
	public class Csv2Sql
	{
        /// <summary>
        /// rs is read by CreateTableFromReportSet, csv and tableName by CreateTable, and
        /// connectionString by both; CreateTableFromReportSet overwrites tableName with a name
        /// derived from the set.
        /// </summary>
        private EtlReportSet rs;
        private string connectionString;
        private string tableName;
        private string csv;
        #region NVarCharTools
        /// <summary>
        /// Doubles the length and returns one less than the first of 64, 128, 256, 512 or 1024 that
        /// exceeds it, with 2047 as the cap. Examples: 20 gives 40 &lt; 64, so 63; 100 gives 200
        /// &lt; 256, so 255; 512 gives 1024, which is not below 1024, so 2047.
        /// </summary>
        public int FixNVarCharSize(int size)
        {
            for(int i = 64; i < 2048; i = i*2)
            {
 
               if(size*2 < i)
                {
                    return i-1;
                }
            }

            return 2047;
           
         }


        #endregion
        #region TypesAndDates
        public Field GetTypeFromStringMulti(string[] sample,bool headernames)
        {
            // Per-type counts in the order int, float, money, datetime, text.
            int[] caches = new int[5] ;
    
            int MaxSize = 20;

            // Index 0 is skipped when headernames is true; blank samples are neither counted nor
            // measured.
            for(int i = ((headernames) ? 1 : 0) ; i < sample.Length; i ++)
            {
                if(sample[i] != null && sample[i].Trim() != ""){
                     string currentType = GetTypeFromString(sample[i]);

                     switch(currentType)
                     {
                         case "int":
                             caches[0] += 1;
                             break;
                          case "float":
                             caches[1] += 1;
                             break;
                         case "money":
                              caches[2] += 1;
                             break;
                         case "datetime":
                             caches[3] += 1;
                             break;
                         case "nvarchar(255)":
                             {
                                caches[4] += 1;
                             }
                             break;
                     }

                     // MaxSize tracks the longest non-blank sample but never drops below its
                     // starting value of 20.
                     if(sample[i].Length > MaxSize)
                         MaxSize = sample[i].Length;

                }
            }

            // The type with the most samples wins. Each test needs a strictly larger count, so
            // ties go to the earlier type in the order int, float, money, datetime, text. Example:
            // 3 ints and 3 texts give int, while 2 texts and 1 int give text. With no non-blank
            // samples the result stays nvarchar(255).
            int MostText = 0;
            string BestType = "nvarchar(255)";
                  
            if(caches[0] > MostText)
            {
                BestType = "int";MostText = caches[0];
            }
            if(caches[1] > MostText)
            {
                BestType = "float";MostText = caches[1];
            }
            if(caches[2] > MostText)
            {
                BestType = "money";MostText = caches[2];
            }
            if(caches[3] > MostText)
            {
                BestType = "datetime";MostText = caches[3];
            }
            if(caches[4] > MostText)
            {
                // Only a winning text type is resized: a longest sample of 40 gives 80 < 128, so
                // nvarchar(127). Because MaxSize starts at 20, the smallest text column this
                // produces is nvarchar(63).
                MaxSize = FixNVarCharSize(MaxSize);
                BestType = "nvarchar(" + MaxSize.ToString() + ")";
                MostText = caches[4];
            }
           
            // For non-text types the third argument is the raw longest length, at least 20; for
            // text it is the rounded size used in the type string.
            return new Field("", BestType,MaxSize);
          }

        public string[] DateFormats
        {
            get
            {
                // The formats hold no spaces because GetTypeFromString removes every space before
                // matching: "March 14, 2020" becomes "March14,2020", which "MMMMdd,yyyy" accepts.
                // A new array is built on every get.
                string[] dateFormats = new string[]{
                                                       "M/dd/yyyyH:m",
                                                       "M/d/yyyyH:m",
                                                       "M/dd/yyyyH:mtt",
                                                       "M/d/yyyyH:mtt",
                                                       "MMMMdd,yyyyHH:mm",
                                                       "MMMMdd,yyyyHH:mmtt",

                                                       "M/dd/yyyyh:m",
                                                       "M/d/yyyyh:m",
                                                       "M/dd/yyyyh:mtt",
                                                       "M/d/yyyyh:mtt",
                                                       "MMMMdd,yyyyhh:mm",
                                                       "MMMMdd,yyyyhh:mmtt",

                                                       "M-dd-yyyy",
                                                       "M-d-yyyy",
                                                       "M-dd-yy",
                                                       "M-d-yy",

                                                       "M/dd/yyyy",
                                                       "M/d/yyyy",
                                                       "M/dd/yy",
                                                       "M/d/yy",

                                                       "MMMMd,yyyy",
                                                       "MMMMdd,yyyy",
                                                       "MMMd,yyyy",
                                                       "MMMdd,yyyy",
                                                       "M,yyyy",
                                                       "M-yyyy",
                                                       "M,yy",
                                                       "M-yy",

                                                       "MMM,yyyy",
                                                       "MMM-yyyy",
                                                       "MMM,yy",
                                                       "MMM-yy",

                                                       "MMMM,yyyy",
                                                       "MMMM-yyyy",
                                                       "MMMM,yy",
                                                       "MMMM-yy",
                                                       "yyyy-MM-ddHH:mm:ss",
                                                       "yyyy-M-dHH:mm:ss",
                                                       "yyyy-MM-ddH:m:ss",
                                                       "yyyy-M-dH:m:ss",
                                                       "yyyy-MM-dd",
                                                       "yyyy-MM-ddhh:mm:ss",
                                                       "yyyy-M-dhh:mm:ss",
                                                       "yyyy-MM-ddh:m:ss",
                                                       "yyyy-M-dh:m:ss",
                                                       "yyyy-MM-ddhh:mm:ss",
                                                       "yyyy-MM-ddhh:mm:ss"
                                                   };
                return dateFormats;
            }
        }

        /// <summary>
        /// Tries the narrowest parse first: int, then float, money and date, falling back to
        /// nvarchar(255). The order matters because "12" would also parse as float or money.
        /// </summary>
        private string GetTypeFromString(string sample)
        {
            // The culture comes from the first language in the request's Accept-Language list, so
            // group and decimal separators, percent and currency symbols follow the user's
            // browser.
            System.Globalization.CultureInfo myCulture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Web.HttpContext.Current.Request.UserLanguages[0]);
            
            // A trailing percent symbol is dropped, so "45%" is classed as int. All spaces are
            // removed next, so "1 000" becomes "1000" and "3/14/2020 10:30" becomes
            // "3/14/202010:30", which "M/dd/yyyyH:m" matches.
            if (sample.EndsWith(myCulture.NumberFormat.PercentSymbol))
            {
                sample = sample.Substring(0, sample.Length - myCulture.NumberFormat.PercentSymbol.Length);
            }

            sample = sample.Replace(" ", "");

            int iresult;
            // Group separators and a leading sign are allowed, so "1,234" and "-7" are int under a
            // culture that groups with commas; "1.5" fails here and reaches the float test.
            if (int.TryParse(sample, System.Globalization.NumberStyles.AllowThousands | 
                System.Globalization.NumberStyles.AllowLeadingWhite | 
                System.Globalization.NumberStyles.AllowTrailingWhite | 
                System.Globalization.NumberStyles.AllowLeadingSign, myCulture.NumberFormat, out iresult))
            {
                return "int";
            }

            double dresult;
            if (double.TryParse(sample, 
                System.Globalization.NumberStyles.AllowThousands | 
                System.Globalization.NumberStyles.AllowLeadingWhite |
                System.Globalization.NumberStyles.AllowTrailingWhite |
                System.Globalization.NumberStyles.AllowDecimalPoint | 
                System.Globalization.NumberStyles.AllowExponent |
                System.Globalization.NumberStyles.AllowLeadingSign, myCulture.NumberFormat, out dresult))
            {
                return "float";
            }

            // Currency style also accepts the culture's currency symbol, so "$5.00" under en-US
            // lands here after failing the float test.
            if (double.TryParse(sample, System.Globalization.NumberStyles.Currency, myCulture.NumberFormat, out dresult))
            {
                return "money";
            }

            DateTime oDate;

            if (DateTime.TryParseExact(sample, this.DateFormats, null, System.Globalization.DateTimeStyles.None, out oDate))
            {
                return "datetime";
            }
            else if ((sample.Length > 10) && DateTime.TryParseExact(sample.Substring(0, 10), this.DateFormats, null, System.Globalization.DateTimeStyles.None, out oDate))
            {
                return "datetime";
            }
               
            return "nvarchar(255)";
           }

        #endregion
        #region "Public properties used for writing to the SQL database, not for reading the CSV"
        public EtlReportSet EtlRS
        {
            get{return rs;}
            set{rs = value;}
        
        }
        public string ConnectionString
        {
            get {return connectionString;}
            set 
            	{connectionString = value;}
        }
        public string TableName
        {
            get {return tableName;}
            set {tableName= value;}
        }
        public string Csv
        {
            get{return csv;}
            set{csv = value;}
        }

        #endregion

        private string FriendlyName(string name)
        {
            // Replaces every character outside A–Z, a–z and 0–9 with an underscore: "Sales Total
            // ($)" becomes "Sales_Total____". Distinct names can give the same result, as "a b"
            // and "a-b" both give "a_b".
            return Regex.Replace(name, @"[^A-Za-z0-9]", "_");
        }

        #region top-level functions
        // creates a table in the target database from the report set in EtlRS
        public void CreateTableFromReportSet(object roleCollection)
        {
            EtlReportSet ers = EtlRS;

            // The table name comes from the set's DataSourceName cleaned by FriendlyName,
            // replacing any TableName set earlier.
            TableName = FriendlyName(ers.DataSourceName);

            CultureInfo currentCulture;

                      // This uses the same culture source as GetTypeFromString, so values are
                      // parsed with the separators and symbols they were classified with.
                      currentCulture = CultureInfo.CreateSpecificCulture(HttpContext.Current.Request.UserLanguages[0]);
            
            // Create connection to the database
            SqlConnection dbConn = new SqlConnection(connectionString);

            // create table in the database
            StringBuilder createTable = new StringBuilder("");

            // Any existing user table with this name is dropped before the CREATE, so running
            // again for the same name replaces its contents.
            createTable.AppendFormat("IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'{0}') AND type in (N'U')) DROP TABLE {0}; ", TableName);

            createTable.Append(" CREATE TABLE ");
            createTable.AppendFormat("{0}(", TableName);

            // ValidEntries maps a field index to its column name; the insert loop uses it both to
            // skip left-out fields and to find each value's column.
            SortedList ValidEntries = new SortedList();

            ArrayList Errors = new ArrayList();

            for(int i=0; i < ers.Fields.Count; i++ )
            {
                // A field is left out when its name is empty, which is how an unchecked include
                // box arrives, or when its cleaned name repeats an earlier column. Example: names
                // Id, Name, "", Name give columns Id and Name for indexes 0 and 1, and indexes 2
                // and 3 go to Errors.
                if(((Field)ers.Fields[i]).Name == "" || ValidEntries.ContainsValue(FriendlyName(((Field)ers.Fields[i]).Name)) )
                {
                    Errors.Add(FriendlyName(((Field)ers.Fields[i]).Name));
                    continue;
                }
                else
                    ValidEntries.Add(i, FriendlyName(((Field)ers.Fields[i]).Name));

                string name = FriendlyName(((Field)ers.Fields[i]).Name);
                string type = ((Field)ers.Fields[i]).Type;
                createTable.AppendFormat("[{0}] {1}, ", name, type);
            }

            // Removes the trailing ", " left after the last column.
            createTable.Length = createTable.Length - 2;
            createTable.Append(")");

            // create table
            SqlCommand cmd = new SqlCommand();
            // The CREATE runs on this separate connection, opened and closed here; the adapter
            // below opens and closes dbConn by itself for Fill and Update.
            SqlConnection cn = new SqlConnection(connectionString);

            try
            {
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = createTable.ToString();
                cmd.Connection = cn;
                cn.Open();
                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                string s = ex.Message;
                // The exception is rethrown unchanged, and the finally block still closes the
                // connection.
                throw;
            }
            finally
            {
                cn.Close();
            }
            
            #region append records

            // Selecting from the new, empty table yields a DataTable with the table's column
            // schema, into which the new rows are added.
            SqlCommand clearTable = new SqlCommand("SELECT * FROM " + TableName, dbConn);
            SqlDataAdapter adaptsql;
            DataSet dbSet = new DataSet();

            //fill the dataset
            adaptsql = new SqlDataAdapter(clearTable);
       
            adaptsql.Fill(dbSet);

            // cb is never read, but constructing it attaches it to the adapter, which lets Update
            // generate INSERT commands for the added rows.
            SqlCommandBuilder cb = new SqlCommandBuilder(adaptsql);

            DataTable dbTable = dbSet.Tables[0];

            // add the records to the table in the database
            for(int i = 1; i < ers.ReportData.Length ; i++)
            {  
                object[] rowdata;

                // ReportData index 0 is never inserted because the loop starts at 1, as the
                // preview in ConfigureData does. Null rows are skipped.
                string[] data = (string[])ers.ReportData.GetValue(i);

                if(data != null)
                {
                    rowdata = new object[ers.Fields.Count];

                    DataRow newRow = dbTable.NewRow();
                    // write each column to the database
                    for(int j = 0; j < ers.Fields.Count; j++)
                    {
                        //nothing to add. next colum
                        if(!ValidEntries.ContainsKey(j))
                            continue;

                        // Each value is cleaned as in GetTypeFromString, with a trailing percent
                        // symbol removed and all spaces stripped. An empty result skips the
                        // assignment at the end of the loop, so that column stays NULL in the new
                        // row.
                        try
                        {
                            string ourCurrencyString = data[j];
                            if (ourCurrencyString.EndsWith(currentCulture.NumberFormat.PercentSymbol))
                            {
                                ourCurrencyString = ourCurrencyString.Substring(0, ourCurrencyString.Length - currentCulture.NumberFormat.PercentSymbol.Length);
                            }

                            ourCurrencyString = ourCurrencyString.Replace(" ", "");

                            if ((ourCurrencyString == "") || (ourCurrencyString == null))
                            {
                                rowdata[j] = DBNull.Value;
                                continue;
                            }

                            // parse the original column
                            if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(int))
                            {
                                // The column's .NET type from the fetched schema picks the parser:
                                // int columns come back as Int32, float as Double, money as
                                // Decimal, datetime as DateTime and nvarchar as String.
                                rowdata[j] = int.Parse(ourCurrencyString, NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, currentCulture.NumberFormat);
                            }

                            else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(double))
                            {
                                rowdata[j] = double.Parse(ourCurrencyString,
                                    NumberStyles.AllowThousands |
                                    NumberStyles.AllowLeadingWhite |
                                    NumberStyles.AllowTrailingWhite |
                                    NumberStyles.AllowLeadingSign | 
                                    NumberStyles.AllowDecimalPoint | 
                                    NumberStyles.AllowExponent, currentCulture.NumberFormat);
                            }
                            else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(decimal))
                            {
                                // Money columns use currency style, so "$1,200.50" is accepted
                                // under en-US.
                                rowdata[j] = double.Parse(ourCurrencyString, NumberStyles.Currency, currentCulture.NumberFormat);
                            }

                            else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(DateTime))
                            {
                                DateTime oDate;
                                // Dates are matched on the raw value with its spaces kept, in
                                // three tries: the whole value, its first 10 characters, then its
                                // first space-separated token. Example: "3/14/2020 10:30" fails
                                // the first two, because the formats hold no spaces and the
                                // 10-character prefix ends in one, and "3/14/2020" then matches.
                                // Only the date part is kept, as a short date string.
                                if (DateTime.TryParseExact(data[j], this.DateFormats, null, System.Globalization.DateTimeStyles.None, out oDate))
                                {
                                    rowdata[j] = oDate.ToShortDateString();
                                }
                                else if ((data[j].Length > 10) && DateTime.TryParseExact(data[j].Substring(0, 10), this.DateFormats, null, System.Globalization.DateTimeStyles.None, out oDate))
                                {
                                    rowdata[j] = oDate.ToShortDateString();
                                }
                                else if (data[j].Length > 10)
                                {
                                    if (DateTime.TryParseExact(data[j].Trim().Split(' ')[0], this.DateFormats, null, System.Globalization.DateTimeStyles.None, out oDate))
                                    {
                                        rowdata[j] = oDate.ToShortDateString();
                                    }
                                    else
                                    {
                                        rowdata[j] = DBNull.Value;
                                    }
                                }
                                else
                                {
                                    rowdata[j] = DBNull.Value;
                                }
                            }

                            else if (Convert.ToString(data[j]).Length > ((Field)ers.Fields[j]).Size)
                            {
                                // Text longer than the field's Size is cut to Size − 1 characters,
                                // so Size 63 keeps 62, and then ##COMMA## markers become commas
                                // again.
                                rowdata[j] = Convert.ToString(data[j]).Substring(0, ((Field)ers.Fields[j]).Size - 1).Replace("##COMMA##", ",");
                            }
                            //Insert the data into the database
                            else
                            {

                                rowdata[j] = Convert.ToString(data[j]).Replace("##COMMA##", ",");
                            }
                        }
                        catch (System.FormatException)
                        {
                            //cannot parse. insert NULL
                            rowdata[j] = System.DBNull.Value;
                        }
                        catch
                        {
                            // Any other failure, such as a row shorter than the field list, also
                            // stores NULL.
                            rowdata[j] = System.DBNull.Value;
                        }

                        // Values are set by column name from ValidEntries, since left-out fields
                        // make the field index and the column position differ.
                        newRow[(string)ValidEntries[j]] = rowdata[j];
                    }
                    dbTable.Rows.Add(newRow);
                }
            }
             
            #endregion

            // save changes

            adaptsql.Update(dbSet);

            // Registers the table as a datasource and, when a role list was given, assigns it to
            // those roles; a null role list is passed through to InsertDatasource as is.
            Util.InsertDatasource(TableName,(ListItemCollection)roleCollection);
            if(roleCollection != null)  Util.UpdateDatasourceRole(TableName,(ListItemCollection)roleCollection);

        }

        private void SetRoleDatasourceTable(string tablename)
        {
          
        }

        // creates a table in the target database from the stored csv
        public void CreateTable()
        {
            CultureInfo myCult = CultureInfo.CreateSpecificCulture(HttpContext.Current.Request.UserLanguages[0]);
            string listChar = myCult.TextInfo.ListSeparator;

            // Create connection to the database
            SqlConnection dbConn = new SqlConnection(connectionString);

            // create table in the database
            StringBuilder createTable = new StringBuilder("");

            createTable.AppendFormat("IF  EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'{0}') AND type in (N'U')) DROP TABLE {0}; ", TableName);

            createTable.Append(" CREATE TABLE ");
            createTable.AppendFormat("{0}(", TableName);
            
            // Rows split on CRLF and fields on the culture's list separator, which is "," for
            // en-US and ";" for de-DE.
            string[] lineStrings = Csv.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string[] headerStrings = lineStrings[0].Split(new string[] { listChar }, StringSplitOptions.None);
            string[] sampleStrings = lineStrings[1].Split(new string[] { listChar }, StringSplitOptions.None);
          
            SortedList ValidEntries = new SortedList();

            ArrayList Errors = new ArrayList();

            for(int i=0; i < headerStrings.Length; i++ )
            {
                // Duplicates are checked on the raw header text, and the header goes unchanged
                // inside the brackets; the report-set path cleans names with FriendlyName instead.
                if(headerStrings[i] == "" || ValidEntries.ContainsValue(headerStrings[i]) )
                {
                    Errors.Add(headerStrings[i]);
                    continue;
                }
                else
                    ValidEntries.Add(i, headerStrings[i]);

                string name = headerStrings[i];
                string type = GetTypeFromString(sampleStrings[i]);
                createTable.AppendFormat("[{0}] {1}, ", name, type);

            }
            createTable.Length = createTable.Length - 2;
            createTable.Append(")");

            SqlCommand createCmd = new SqlCommand(createTable.ToString(), dbConn);
            dbConn.Open();
            try
            {
                createCmd.ExecuteNonQuery();
            }
            finally
            {
                dbConn.Close();
            }

            #region append records

            SqlCommand clearTable = new SqlCommand("SELECT * FROM " + TableName, dbConn);
            SqlDataAdapter adaptsql;
            DataSet dbSet = new DataSet();
            
            //fill the dataset
            adaptsql = new SqlDataAdapter(clearTable);
            adaptsql.Fill(dbSet);

            SqlCommandBuilder cb = new SqlCommandBuilder(adaptsql);

            DataTable dbTable = dbSet.Tables[0];

            // add the records to the table in the database
            for(int i=1; i < lineStrings.Length; i++)
            {
                // Blank lines, such as the one after a trailing CRLF, are skipped.
                if(lineStrings[i] == "")
                    continue;

                string[] data = lineStrings[i].Split(new string[] { listChar }, StringSplitOptions.None);
            
                // Values beyond the header count have no ValidEntries key and are skipped by the
                // loop below.
                object[] rowdata = new object[data.Length];

                DataRow newRow = dbTable.NewRow();
                // write each column to the database
                for(int j = 0; j < data.Length; j++)
                {
                    //nothing to add. next colum
                    if(!ValidEntries.ContainsKey(j))
                        continue;

                    try
                    {
                        string ourCurrencyString = data[j];
                        if (ourCurrencyString.EndsWith(myCult.NumberFormat.PercentSymbol))
                        {
                            ourCurrencyString = ourCurrencyString.Substring(0, ourCurrencyString.Length - myCult.NumberFormat.PercentSymbol.Length);
                        }

                        ourCurrencyString = ourCurrencyString.Replace(" ", "");

                        if ((ourCurrencyString == "") || (ourCurrencyString == null))
                        {
                            rowdata[j] = DBNull.Value;
                            continue;
                        }

                        // parse the original column
                        if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(int))
                        {
                            rowdata[j] = int.Parse(ourCurrencyString, NumberStyles.AllowThousands | NumberStyles.AllowLeadingWhite
                                | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, myCult.NumberFormat);

                        }
                        else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(double))
                        {
                            rowdata[j] = double.Parse(ourCurrencyString,
                                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite
                                | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint 
                                | NumberStyles.AllowThousands | NumberStyles.AllowExponent, myCult.NumberFormat);
                        }
                        else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(decimal))
                        {
                            rowdata[j] = double.Parse(ourCurrencyString, NumberStyles.Currency, myCult.NumberFormat);
                        }
                        else if (dbTable.Columns[(string)ValidEntries[j]].DataType == typeof(DateTime))
                        {
                            // Dates must match a format exactly once spaces are removed; a miss
                            // throws FormatException and stores NULL.
                            rowdata[j] = DateTime.ParseExact(ourCurrencyString, this.DateFormats, null, System.Globalization.DateTimeStyles.None);
                        }
                        //Insert the data into the database
                        else
                        {

                            // Text is stored as it appears in the line, with no truncation and no
                            // ##COMMA## handling.
                            rowdata[j] = Convert.ToString(data[j]);


                        }
                    }
                    catch (System.FormatException)
                    {
                        //cannot parse. insert NULL
                        rowdata[j] = System.DBNull.Value;
                    }
                    catch (System.OverflowException)
                    {
                        // An overflow, such as "99999999999" for an int column, also stores NULL;
                        // exceptions of any other kind propagate out of CreateTable.
                        rowdata[j] = System.DBNull.Value;
                    }

                    newRow[(string)ValidEntries[j]] = rowdata[j];
                }

                dbTable.Rows.Add(newRow);
               
            }
             
            #endregion
            
            // save changes

            adaptsql.Update(dbSet);
             
        }
    }
      #endregion
     /// <summary> 
    /// CSVReaderException is thrown when the format and or encoding of the CSV file does not 
    /// conform to RFC4180.
    /// </summary>
    public class CSVReaderException : ApplicationException 
    {
        /// <summary> 
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public CSVReaderException(string message) : base(message) {;}
    }
}
