/*
 * Matches user-typed table names against schema and table names, splits bracketed multi-part
 * names, and picks data types and columns for report fields. The NameMatchesUserInput overloads
 * feed into one another: the data-source overload and the fully-qualified-name overload both end
 * in the four-argument form, which GetDatasourcesCategories uses to give tables their categories.
 * GenerateColumnsFromSp and IsSpParamField share SpParamPrefix, so stored procedure parameters
 * turned into columns can later be recognized by their last name part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using Teltera.AdHoc.Database;
using Teltera.AdHoc.Reporting;

namespace Teltera.AdHoc.Toolkits
{
  internal static class DatabaseToolkit
  {
    /// <summary>
    /// The names of the SQL types treated as binary, kept as strings because IsFieldBinary compares
    /// by the enum's name; Unknown counts as binary too.
    /// </summary>
    private static readonly List<string> BinaryTypes = new List<string>
    {
      SqlType.Unknown.ToString(),
      SqlType.Binary.ToString(),
      SqlType.VarBinary.ToString(),
      SqlType.Text.ToString(),
      SqlType.Image.ToString()
    };

    /// <summary>
    /// int.MaxValue as a double and as a decimal, so IsNaN can compare boxed values of either type
    /// without converting on each call.
    /// </summary>
    private static readonly double IntMaxAsDbl = Convert.ToDouble(int.MaxValue);
    private static readonly decimal IntMaxAsDec = Convert.ToDecimal(int.MaxValue);
    internal const string SpParamPrefix = "PARAM_";

    internal static bool IsFieldBinary(Field field)
    {
      if (field == null)
        throw new ArgumentNullException("field");
      if (field.DbColumn == null)
        throw new ArgumentException("Field should have DbColumn.");
      var sType = field.DbColumn.SqlType.ToString();
      return BinaryTypes.IndexOf(sType) >= 0;
    }

    internal static bool NameMatchesUserInput(IDataSource table, string userInput, string[] possibleConnectionAliases)
    {
      return NameMatchesUserInput(table.Schema, table.Name, userInput, possibleConnectionAliases) || table.FullName.ToLower() == userInput.ToLower();
    }

    internal static bool NameMatchesUserInput(string fullyQualifiedTableName, string userInput, string[] possibleConnectionAliases)
    {
      // The last "].[" separates the table from everything before it, so "[db].[dbo].[Orders]"
      // gives schema "db].[dbo" after the outer brackets are trimmed, and table "Orders"; a name
      // with no "].[" never matches.
      var indexOfSplitter = fullyQualifiedTableName.LastIndexOf("].[", StringComparison.Ordinal);
      if (indexOfSplitter < 0) return false;
      var schema = fullyQualifiedTableName.Substring(0, indexOfSplitter).Trim('[', ']');
      var table = fullyQualifiedTableName.Substring(indexOfSplitter + 3).Trim('[', ']');
      return NameMatchesUserInput(schema, table, userInput, possibleConnectionAliases);
    }

    internal static bool NameMatchesUserInput(string schema, string table, string userInput, string[] possibleConnectionAliases)
    {
      userInput = userInput.ToLower();
      schema = schema.ToLower();
      bool result = false;
      List<string> aliases;
      // The empty alias is added so the loop runs at least once, and so the table name is also
      // tried with no alias prefix removed.
      if(possibleConnectionAliases == null || possibleConnectionAliases.Length == 0)
        aliases = new List<string>();
      else
        aliases = new List<string>(possibleConnectionAliases);
      aliases.Add("");

      foreach (var alias in aliases)
      {
        // A "schema.*" input matches every table in that schema, with or without brackets around
        // the schema.
        if (userInput.Contains(".*"))
        {
          var schemaPart = userInput.Substring(0, userInput.IndexOf(".*", StringComparison.Ordinal));
          if (schema == schemaPart || "[" + schema + "]" == schemaPart)
          {
            result = true;
            break;
          }
        }

        var lowerCaseTable = table.ToLower();
        // Strips an "alias/" prefix from the table name, so with alias "conn1" the table
        // "conn1/Orders" is compared as "orders".
        if (!string.IsNullOrEmpty(alias)) lowerCaseTable = lowerCaseTable.Replace(alias.ToLower() + "/", "");

        if (lowerCaseTable == userInput || "[" + lowerCaseTable + "]" == userInput)
        {
          result = true;
          break;
        }

        if ("[" + schema + "].[" + lowerCaseTable + "]" == userInput)
        {
          result = true;
          break;
        }

        string resultSchema = schema;

        // For a multi-part schema such as "db].[dbo", only the last part ("dbo") is kept, so the
        // input "[dbo].[orders]" or "dbo.orders" still matches.
        if (resultSchema.Contains("].["))
        {
          resultSchema = StringToolkit.RemoveSubstrings(resultSchema.Substring(resultSchema.IndexOf("].[", StringComparison.Ordinal) + 3), new[] { "[", "]" });
        }

        if ("[" + resultSchema + "].[" + lowerCaseTable + "]" == userInput)

        {
          result = true;
          break;
        }

        // The last check ignores all brackets on both sides, so "dbo.orders", "[dbo].orders" and
        // "[dbo].[orders]" are treated as equal.
        var removedBracesInput = StringToolkit.RemoveSubstrings(userInput, new[] { "[", "]" });
        if (resultSchema + "." + lowerCaseTable == removedBracesInput
            || StringToolkit.RemoveSubstrings(schema + "." + lowerCaseTable, new[] { "[", "]" }) == removedBracesInput)
        {
          result = true;
          break;
        }
      }

      return result;
    }

    internal static bool ContainsTableName(HashSet<string> dict, string schema, string name, string tableFullName)
    {
      // A null or empty set means there is no filter, so every table passes.
      if (dict == null || dict.Count == 0) return true;
      // Entries are compared with lowercased names, so the set has to hold lowercase strings to
      // match.
      if (!string.IsNullOrEmpty(tableFullName) && dict.Contains(tableFullName.ToLower())) return true;

      var resultSchema = (schema ?? "").ToLower();
      var resultName = name.ToLower();

      if (dict.Contains(resultName) || dict.Contains("[" + resultName + "]") ||
          dict.Contains("[" + resultSchema + "].[" + resultName + "]"))
      {
        return true;
      }

      // Without a schema, only the bare and bracketed table names above can match.
      if (string.IsNullOrEmpty(resultSchema))
        return false;

      if (dict.Contains(StringToolkit.RemoveSubstrings(resultSchema + "." + resultName, new[] { "[", "]" })))
        return true;

      // As in NameMatchesUserInput, a multi-part schema such as "[db].[dbo]" is also tried through
      // its last part alone, giving "dbo.orders" or "[dbo].[orders]".
      int indexOfSplitter = resultSchema.IndexOf("].[", StringComparison.Ordinal);
      if (indexOfSplitter < 0) return false;

      string resultSubSchema = StringToolkit.RemoveSubstrings(resultSchema.Substring(indexOfSplitter + 3), new[] { "[", "]" });
      return dict.Contains(resultSubSchema + "." + resultName) ||
             dict.Contains("[" + resultSubSchema + "].[" + resultName + "]");
    }

    internal static string[] SplitEntityName(string name, string[] delimiters)
    {
      // The first delimiter found in the name is used, and empty pieces are dropped; if no
      // delimiter occurs, the name is split on dots and empty pieces are kept.
      foreach (var delimiter in delimiters)
      {
        if (name.Contains(delimiter))
          return name.Split(new [] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
      }
      return name.Split('.');
    }
    
    internal static Dictionary<string, string> GetDatasourcesCategories(Array tables)
    {
      var result = new Dictionary<string, string>();
      var driver = AdHocContext.Driver;

      string[] possibleConnectionAliases = null;
      // Connection aliases are only known for this driver type; for any other driver the name
      // matching tries the empty alias alone.
      if (driver is Fusion.IFusionDriverInternal)
        possibleConnectionAliases = ((Fusion.IFusionDriverInternal)driver).GetAllConnectionAliases();

      foreach (Table table in tables)
      {
        foreach (var pair in AdHocSettings.DataSourceCategories.Keys)
        {
          foreach (var tblName in AdHocSettings.DataSourceCategories[pair])
          {
            // A table that matches names in several categories keeps the last category it matched,
            // since each match overwrites the entry.
            if (NameMatchesUserInput(table.FullName, tblName, possibleConnectionAliases))
              result[table.FullName] = pair;
          }
        }
      }
      return result;
    }

    internal static string[] SplitTablesFromDesignerParam(string s, char[] splitters, bool skipEmpty, int nodesLimit)
    {
      if (s == null) return new string[] { };
      // Without "].[" no bracketed name can hold a splitter, so a plain Split is enough.
      if (!s.Contains("].["))
      {
        if (!skipEmpty)
        {
          return s.Split(splitters);
        }
        else
        {
          return s.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
        }
      }

      var splitters_d = new Dictionary<char, int>();

      foreach (var split in splitters)
        if (!splitters_d.ContainsKey(split)) splitters_d.Add(split, 0);
      
      var candidatesForResult = new List<string>();
      //First val should be some symbol
      var i = 1;
      var name = s[0].ToString();
      var indexOfBraces = 0;
      // Bracket depth is updated from the previous character, so a splitter inside "[...]" stays
      // part of the name; for "[a].[b],[c].[d]" split on ',' the result is "[a].[b]" and
      // "[c].[d]". The last character is left for the step after the loop.
      for (; i < s.Length - 1; i++)
      {
        if (s[i - 1] == '[') indexOfBraces++;
        else if (s[i - 1] == ']') indexOfBraces--;

        if (!splitters_d.ContainsKey(s[i]) || indexOfBraces > 0)
          name += s[i];
        else
        {
          if (!skipEmpty || !string.IsNullOrEmpty(name))
            candidatesForResult.Add(name);

          name = "";
          // Once the parts found reach nodesLimit minus one, the rest of the string after the
          // splitter becomes the last part without being split; with nodesLimit 2,
          // "[a].[b],[c],[d]" gives "[a].[b]" and "[c],[d]".
          if (nodesLimit > 0 && candidatesForResult.Count + 1 == nodesLimit)
          {
            candidatesForResult.Add(s.Substring(i + 1));
            return candidatesForResult.ToArray(); //to avoided appendidng last a,d
          }
        }
      }

      // The last character is added unless it is a splitter that directly follows a closing
      // bracket.
      if (!splitters_d.ContainsKey(s[s.Length - 1]) || s[s.Length - 2] != ']') name += s[s.Length - 1];
      if (!skipEmpty || !string.IsNullOrEmpty(name))
        candidatesForResult.Add(name);

      return candidatesForResult.ToArray();      
    }

    /// <summary>
    /// True only for a boxed double or decimal equal to int.MaxValue; values of any other type,
    /// including int, return false.
    /// </summary>
    internal static bool IsNaN(object value)
    {
      var numeric = value as double?;
      if (numeric.HasValue && numeric == IntMaxAsDbl)
        return true;

      var decimals = value as decimal?;
      return decimals.HasValue && decimals == IntMaxAsDec;
    }

    internal static void RemoveRowsWithDupValue(AdHocDataTable table, int colIndex)
    {
      var alreadyHave = new HashSet<object>();
      var rows = table.Rows;
      // The index moves on only when a row is kept, because RemoveAt shifts the next row into the
      // current position. The first row with each value stays, and values are compared through the
      // HashSet's default equality.
      for (var i = 0; i < rows.Count; )
      {
        if (alreadyHave.Add(rows[i].Items[colIndex])) i++;
        else rows.RemoveAt(i);
      }
    }

    internal static bool IsSpParamField(string columnFullName)
    {
      var parts = Utility.GetColumnNameParts(columnFullName);
      // Needs more than two name parts, so a bare "PARAM_x" with no table qualifier is not counted
      // as a parameter field.
      return parts.Length > 2 && parts[parts.Length - 1].StartsWith(SpParamPrefix);
    }

    internal static Type GetExptectedDataType(Column dbColumn, string aggregateFunctionKey)
    {
      // String is the fallback when no function key matches and no column is given.
      var result = typeof(string);

      if (BaseFunctionKey.IsEquals(aggregateFunctionKey, 
          StandardAggregateFunctionKey.GROUP_BY_YEAR, StandardAggregateFunctionKey.GROUP_BY_DAY_OF_WEEK, 
          StandardAggregateFunctionKey.GROUP_BY_MONTH, StandardAggregateFunctionKey.GROUP_BY_MONTH_NAME,
          StandardAggregateFunctionKey.GROUP_BY_DAY, StandardAggregateFunctionKey.DAYS_OLD,
          StandardAggregateFunctionKey.SUM_DAYS_OLD, StandardAggregateFunctionKey.AVG_DAYS_OLD,
          StandardAggregateFunctionKey.COUNT, StandardAggregateFunctionKey.COUNT_DISTINCT))
        result = typeof(int);
      else if (BaseFunctionKey.IsEquals(
          aggregateFunctionKey, 
          StandardAggregateFunctionKey.GROUP_BY_YEAR_AND_MONTH_NAME, 
          StandardAggregateFunctionKey.GROUP_BY_QUARTER))
        result = typeof(string);
      else if(dbColumn != null)
      {
        result = dbColumn.Type;
        if (dbColumn.SqlType == SqlType.Time) result = typeof (string); //allows free text input
      }

      // The char type is entered as text, whatever branch above produced it.
      if (result == typeof(char)) // numeric input type for char is not supported by UI
        result = typeof(string);

      // numeric input values for Guid is not supported by a database after releasing of AHDW-7511
      if (result == typeof(Guid) && BaseFunctionKey.IsEquals(
            aggregateFunctionKey, 
            StandardAggregateFunctionKey.COUNT, 
            StandardAggregateFunctionKey.COUNT_DISTINCT))
        result = typeof(int);

      return result;
    }

    internal static Column[] FindMatchingColumns(string colFullName, List<Table> inTables)
    {
      // Keeps the text after the last dot and removes at most one leading "[" or '"' and one
      // trailing "]" or '"', so "[dbo].[Orders].[Id]" looks up "Id".
      var indexOfLastDot = colFullName.LastIndexOf('.');
      var shortColumnHavingPossiblyAgg = colFullName.Substring(indexOfLastDot + 1, colFullName.Length - indexOfLastDot - 1);
      if(shortColumnHavingPossiblyAgg[0] == '[' || shortColumnHavingPossiblyAgg[0] == '"')
        shortColumnHavingPossiblyAgg = shortColumnHavingPossiblyAgg.Substring(1, shortColumnHavingPossiblyAgg.Length - 1);
      if (shortColumnHavingPossiblyAgg[shortColumnHavingPossiblyAgg.Length - 1] == ']' || shortColumnHavingPossiblyAgg[shortColumnHavingPossiblyAgg.Length - 1] == '"')
        shortColumnHavingPossiblyAgg = shortColumnHavingPossiblyAgg.Substring(0, shortColumnHavingPossiblyAgg.Length - 1);


      var result = new List<Column>();
      foreach (var inTable in inTables)
      {
        // "*" adds every column of every table; any other name adds at most one column per table,
        // from a lookup on the table's column collection.
        if(shortColumnHavingPossiblyAgg != "*")
        {
          var column = inTable.Columns[shortColumnHavingPossiblyAgg];
          if(column != null)
            result.Add(column);
        }
        else
        {
          result.AddRange(inTable.Columns.AllValues.Cast<Column>());
        }
      }
      return result.ToArray();
    }

    internal static Column FindMatchingColumn(string colFullName, Table inTable)
    {
      // Gives null unless exactly one column matched, so "*" on a table with several columns also
      // gives null.
      var result = FindMatchingColumns(colFullName, new List<Table> { inTable });
      if (result.Length == 1)
        return result[0];

      return null;
    }

    internal static ColumnCollection GenerateColumnsFromSp(StoredProcedure sp)
    {
      var spColumns = new ColumnCollection();
      foreach (Column column in sp.Columns.AllValues)
      {
        spColumns.Add(column.Name, column);
      }
      var aliases = AdHocSettings.FieldAliases;
      foreach (Param param in sp.Params.AllValues)
      {
        // Every "@" is replaced, so "@Id" becomes "PARAM_Id"; a parameter whose column name is
        // already taken by a result column is skipped.
        var colName = param.Name.Replace("@", SpParamPrefix);
        if (spColumns[colName] == null)
        {
          var col = new Column(colName, param.SqlType);
          col.IsSpParameter = true;
          spColumns.Add(colName, col);
          // The display alias comes from an alias already stored for the bare parameter name
          // ("Id"), or else becomes "Id(Param)". It is stored under the "PARAM_" column name so
          // the new column shows that label.
          var alias = aliases[param.Name.Replace("@", "")];
          if (string.IsNullOrEmpty(alias))
          {
            alias = param.Name.Replace("@", "") + "(Param)";
          }
          aliases[param.Name.Replace("@", SpParamPrefix)] = alias;
        }
      }
      return spColumns;
    }
  }
}
