/*
 * Turns a report's result table into a map control with shaded regions and bar-shaped indicator
 * symbols. Report fields are found by their Description text. The shared AdHocDataTable is changed
 * in place: columns are added, cells are normalized, and rows are summed, cleared and rebuilt, so
 * the order of steps in CreateChildControls matters. GenerateMapControl is the entry point. In
 * memory mode it builds the control at once, saves the image bytes and registers them with
 * ResponseServer under the control's ID, which the image URL requests as fid. Otherwise the
 * control is returned unbuilt and is built when it renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using System.Web.UI;
using System.IO;

using System.Net;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Design;
using System.Web.UI.WebControls;
using Dundas.Maps.WebControl;

using Teltera.AdHoc.Map;
using Teltera.AdHoc.Toolkits;
using ShapeCollection = Dundas.Maps.WebControl.ShapeCollection;

using System.Globalization;

namespace Teltera.AdHoc
{
    /// <summary>
    /// Instances come only from GenerateMapControl, since the constructor is private. Each instance
    /// keeps its own USA and UK spellings, so two maps built in the same process do not affect each
    /// other's shape names.
    /// </summary>
    public class DundasMap : Control
    {
        /// <summary>
        /// Supplies the fields and MapSettings. The same index is used for a report field and for a
        /// formatResult column (countryFieldInd, shadingFieldInd and the others), so the table's
        /// columns must follow the order of report.Fields.
        /// </summary>
        private Report report;

        /// <summary>
        /// Changed in place by the normalizing, summing, completing and greying helpers, and also
        /// used as the map's data source, so the caller's table does not stay as it was passed in.
        /// </summary>
        private AdHocDataTable formatResult;

        /// <summary>
        /// Stays null until CreateChildControls reaches map configuration; GenerateMapControl reads
        /// it right after EnsureChildControls.
        /// </summary>
        private MapControl mapControl;

        /// <summary>
        /// When true, the indicator-image base URL gets its host replaced by localhost even if it
        /// is https. This applies only in memory mode and only when no DundasImagesPath is set.
        /// </summary>
        public static bool ForceLocalhost { get; set; }

        /// <summary>
        /// Read again on every access. Memory storage is used unless a storage provider is
        /// available and its iz_StoreMapsOnDisc flag reads true; with no provider it is always
        /// memory.
        /// </summary>
        private static bool StoreMapInMemory
        {
            get
            {
                if (AdHocContext.Storage.ProviderAvailable)
                    return global::AdHoc.DataStorage.StorageUtility.GetFlagValue("iz_StoreMapsOnDisc") != true;
                return true;
            }
        }

        /// <summary>
        /// This map's own spellings: NormalizeCountryField sets them from the data, and
        /// CreateChildControls names this map's shapes for the two countries with them.
        /// </summary>
        private string _replaceUSA = "United States";
        private string _replaceUK = "United Kingdom";

        /// <summary>
        /// Aliases are lowercase because each cell is trimmed and lowercased before the Contains
        /// check, so " U.S.A. " matches "u.s.a.".
        /// </summary>
        private static string[] usa = new string[] { "usa", "u.s.a.", "us", "u.s.", "united states of america" };

        private static string[] uk = new string[] { "uk", "u.k.", "united kingdom of great britain and northern ireland" };

        /// <summary>
        /// The string is lowercased first because ToTitleCase leaves all-uppercase words as they
        /// are. For example, "NEW YORK" becomes "New York" instead of staying unchanged. It uses
        /// the current culture's casing rules.
        /// </summary>
        private static string Capitalize(string s)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(s.ToLower());
        }

        private DundasMap(Report report, AdHocDataTable formatResult)
        {
            this.report = report;
            this.formatResult = formatResult;
        }

        /// <summary>
        /// Turns DBNull into null so callers can test a single value for an empty cell.
        /// </summary>
        private static object GetRowValue(AdHocDataRow row, int index)
        {
            return (row[index].GetType() != typeof(DBNull)) ? row[index] : null;
        }

        /// <summary>
        /// An empty cell gives "" and any other value gives its trimmed text. Callers treat "" as
        /// the empty or unmatched case.
        /// </summary>
        private static string GetRowStringValue(AdHocDataRow row, int index)
        {
            object value = GetRowValue(row, index);

            return (value == null) ? "" : value.ToString().Trim();
        }

        /// <summary>
        /// Tables keyed by lowercase short state codes, chosen by map type. For maps other than USA
        /// and Australia the result is an empty dictionary, so every lookup misses and no state is
        /// ever matched.
        /// </summary>
        private static Dictionary<string, string> GetShortStateState(bool usaMap, bool australiaMap)
        {
            if (usaMap)
                return AdHocSettings.ShortStateState;
            if (australiaMap)
                return AdHocSettings.ShortStateStateAustralia;
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// The reverse tables, keyed by lowercase full state names and giving the short code. As
        /// with GetShortStateState, other map types get an empty dictionary.
        /// </summary>
        private static Dictionary<string, string> GetStateShortState(bool usaMap, bool australiaMap)
        {
            if (usaMap)
                return AdHocSettings.StateShortState;
            if (australiaMap)
                return AdHocSettings.StateShortStateAustralia;
            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Rewrites each state cell as an uppercase short code, so it matches the shape names built
        /// in CreateChildControls. A full name is looked up in StateShortState. A value that is
        /// already a known code is kept. Anything else, including an empty cell, becomes "". For
        /// example, " Texas " is lowered to "texas"; if that key exists its code is written,
        /// otherwise the cell is cleared.
        /// </summary>
        private static void NormalizeStateField(AdHocDataTable ds, int stateFieldInd, bool usaMap, bool australiaMap)
        {
            Dictionary<string, string> ShortStateState = GetShortStateState(usaMap, australiaMap);
            Dictionary<string, string> StateShortState = GetStateShortState(usaMap, australiaMap);

            foreach (AdHocDataRow row in ds.Rows)
            {
                string stateName = GetRowStringValue(row, stateFieldInd).ToLower();
                string stateNorm = (StateShortState.ContainsKey(stateName)) ? StateShortState[stateName] : "";

                // A value is kept as is only if the full-name lookup failed and it is itself a key
                // of the code table.
                if (string.IsNullOrEmpty(stateNorm) && ShortStateState.ContainsKey(stateName))
                    stateNorm = stateName;

                if (stateNorm == null)
                    stateNorm = "";

                // Uppercasing is needed because shape names are uppercased codes and
                // GreyEmptyShapes compares names case-sensitively.
                row[stateFieldInd] = stateNorm.ToUpper();
            }
        }

        /// <summary>
        /// Title-cases country names so they match shape keys. USA and UK aliases are left
        /// untouched, and instead their spelling is recorded so this map's shape can be renamed to
        /// it. If several aliases appear, the last row wins.
        /// </summary>
        private void NormalizeCountryField(AdHocDataTable ds, int countryFieldInd)
        {
            // Each row is checked against both alias lists before title-casing. As a result, "usa"
            // stays "usa" in the table, and the shape is later renamed to "usa" to match it.
            foreach (AdHocDataRow row in ds.Rows)
            {
                string countryName = GetRowStringValue(row, countryFieldInd);
                if (usa.Contains(countryName.ToLower()))
                {
                    _replaceUSA = countryName;
                }
                else if (uk.Contains(countryName.ToLower()))
                {
                    _replaceUK = countryName;
                }
                else
                {
                    row[countryFieldInd] = Capitalize(countryName);
                }
            }
        }

        /// <summary>
        /// Title-cases every city cell in place; empty or DBNull cells become "". SumCityValues and
        /// the dot lookup lowercase the value again, so this mainly sets how the names are
        /// displayed.
        /// </summary>
        private static void NormalizeCityField(AdHocDataTable ds, int cityFieldInd)
        {
            foreach (AdHocDataRow row in ds.Rows)
            {
                string cityName = GetRowStringValue(row, cityFieldInd);

                // Correct the letter cases
                row[cityFieldInd] = Capitalize(cityName);
            }
        }

        /// <summary>
        /// Used when the report has no shading field. It adds an int column named "ShadingValue"
        /// (the same name the shape rule uses) and fills every existing row with 0, so the rule
        /// still finds a value. It returns the column's index.
        /// </summary>
        private static int AddEmptyShadingValueColumn(AdHocDataTable ds)
        {
            AdHocDataColumn column = new AdHocDataColumn("ShadingValue", typeof(int));
            ds.Columns.Add(column);

            int shadingValuesIndex = ds.Columns.IndexOf("ShadingValue");
            foreach (AdHocDataRow row in ds.Rows)
            {
                row[shadingValuesIndex] = 0;
            }
            return shadingValuesIndex;
        }

        /// <summary>
        /// Adds a State column, left as DBNull in every row, for USA or Australia maps without a
        /// state field. NormalizeStateField then turns those cells into "".
        /// </summary>
        private static int AddEmptyStateColumn(AdHocDataTable ds)
        {
            AdHocDataColumn column = new AdHocDataColumn("State", typeof(string));
            ds.Columns.Add(column);
            return ds.Columns["State"].Ordinal;
        }

        /// <summary>
        /// Adds one row for each known state code that no row names yet, so that every state shape
        /// has a row. A row counts as naming a state if its lowercased value equals the code or is
        /// a full name that maps to it. If emptyShadingValueColumn is negative, the new rows keep
        /// DBNull shading, so GreyEmptyShapes later greys them; otherwise they get 0.
        /// </summary>
        private static void CompleteStates(AdHocDataTable dataTable, int stateFieldInd, int emptyShadingValueColumn, bool usaMap, bool australiaMap)
        {
            Dictionary<string, string> ShortStateState = GetShortStateState(usaMap, australiaMap);
            Dictionary<string, string> StateShortState = GetStateShortState(usaMap, australiaMap);

            // The list built after Where runs the whole query before ForEach adds rows, so
            // dataTable.Rows is not modified while Any is still enumerating it. Each code scans
            // every row, so the cost is the number of codes times the number of rows.
            ShortStateState
                .ToList()
                .Where(
                    item =>
                        !dataTable
                        .Rows
                        .Any(
                            row =>
                            {
                                // Rows already passed through NormalizeStateField hold uppercase
                                // codes; lowercasing them here makes them equal to the lowercase
                                // dictionary keys.
                                string state = GetRowStringValue(row, stateFieldInd).ToLower();
                                if (StateShortState.ContainsKey(state))
                                    state = StateShortState[state];

                                return item.Key == state;
                            }
                        )
                )
                .ToList()
                .ForEach(
                    state =>
                    {
                        // Only the state and, optionally, the shading cell are set; every other
                        // column in the new row keeps its default.
                        AdHocDataRow row = dataTable.NewRow();
                        row[stateFieldInd] = state.Key.ToUpper();
                        if (emptyShadingValueColumn >= 0)
                            row[emptyShadingValueColumn] = 0;
                        dataTable.Rows.Add(row);
                    }
                );
        }

        /// <summary>
        /// Shapes whose row has an empty shading value are painted grey and lose their link and
        /// area attributes. The empty cell is also set to DBNull so the value-based rule skips it.
        /// Several rows may name the same shape; that shape is greyed once.
        /// </summary>
        private static void GreyEmptyShapes(AdHocDataTable dataTable, int shapeFieldIndex, int shadingFieldIndex, ShapeCollection shapeCollection)
        {
            // Used as a set of shape names. The int value is never read.
            Dictionary<string, int> hasValue = new Dictionary<string, int>();

            foreach (AdHocDataRow row in dataTable.Rows)
            {
                if (string.IsNullOrEmpty(GetRowStringValue(row, shadingFieldIndex)))
                {
                    // Writing DBNull, rather than leaving "", also makes BordersByShapes skip this
                    // row, so greyed shapes do not widen the auto-zoom area.
                    row[shadingFieldIndex] = DBNull.Value;
                    // The cast assumes the shape column holds strings. Duplicate shape names share
                    // one entry.
                    hasValue[(string)row[shapeFieldIndex]] = 0;
                }
            }

            // shape.Name is compared with the dictionary's default case-sensitive comparer, so
            // table values must already be in shape-name form: uppercase codes for states, and
            // title-cased or renamed alias spellings for countries.
            foreach (Shape shape in shapeCollection)
            {
                if (hasValue.ContainsKey(shape.Name))
                {
                    // Opaque mid-grey. Clearing Href and MapAreaAttributes removes any drill-down
                    // that CreateChildControls set on the shape earlier, because greying runs
                    // after the drill-down setup.
                    shape.Color = Color.FromArgb(255, 128, 128, 128);
                    shape.Href = "";
                    shape.MapAreaAttributes = "";
                }
            }
        }

        /// <summary>
        /// Completion must come first. It passes -1 as the shading column, so the added rows keep
        /// DBNull shading and GreyEmptyShapes then greys those states together with any state whose
        /// own shading is empty.
        /// </summary>
        private static void GreyEmptyStates(AdHocDataTable dataTable, int stateFieldInd, int shadingFieldInd, ShapeCollection shapeCollection, bool usaMap, bool australiaMap)
        {
            // If there are empty states then complete value table with them
            CompleteStates(dataTable, stateFieldInd, -1, usaMap, australiaMap);

            // If a state has the empty shading value or wasn't presented in the original result value table, then remove the hyper link of this state in the map too
            GreyEmptyShapes(dataTable, stateFieldInd, shadingFieldInd, shapeCollection);
        }

        /// <summary>
        /// Works like GreyEmptyStates, but the list of expected names comes from the shapes
        /// themselves instead of a state table. Each shape whose name no row matches exactly gets a
        /// new row with only the country set, so its shading stays DBNull and it is greyed.
        /// </summary>
        private static void GreyEmptyCountries(AdHocDataTable dataTable, int countryFieldInd, int shadingFieldInd, ShapeCollection shapeCollection)
        {
            Dictionary<string, int> HasValue = new Dictionary<string, int>();

            foreach (Shape shape in shapeCollection)
            {
                // Add, rather than the indexer, throws ArgumentException if two shapes share a
                // name. Shape names come from dictionary keys, so for country maps they are
                // distinct.
                HasValue.Add(shape.Name, 0);
            }

            foreach (AdHocDataRow row in dataTable.Rows)
            {
                string country = GetRowStringValue(row, countryFieldInd);
                // Matching is exact and case-sensitive against shape names, which is why
                // NormalizeCountryField title-cases countries and why the USA and UK shapes are
                // renamed to the data's spelling.
                if (!string.IsNullOrEmpty(country) && HasValue.ContainsKey(country))
                    HasValue[country] = 1;
            }

            foreach (KeyValuePair<string, int> kvp in HasValue)
            {
                if (kvp.Value == 0)
                {
                    AdHocDataRow row = dataTable.NewRow();
                    row[countryFieldInd] = kvp.Key;
                    dataTable.Rows.Add(row);
                }
            }

            GreyEmptyShapes(dataTable, countryFieldInd, shadingFieldInd, shapeCollection);
        }

        /// <summary>
        /// Makes sure State and City columns exist, adding them by name if the report lacks them,
        /// and returns their indexes through the out parameters. It then fills them from
        /// PostalShortStateCity for each row whose trimmed postal code is a key. Codes that are not
        /// found leave the row's state and city as they were.
        /// </summary>
        private static void PostalsToStatesCities(AdHocDataTable dataTable, int postalFieldInd, int stateFieldInd, int cityFieldInd, out int stateInd, out int cityInd)
        {
            if (stateFieldInd == -1)
            {
                AdHocDataColumn column = new AdHocDataColumn("State", typeof(string));
                dataTable.Columns.Add(column);

                stateFieldInd = dataTable.Columns["State"].Ordinal;
            }
            // Only the caller's res* indexes see a column added here. Steps in CreateChildControls
            // that test the original stateFieldInd still treat the report as having no state
            // field.
            stateInd = stateFieldInd;

            if (cityFieldInd == -1)
            {
                AdHocDataColumn column = new AdHocDataColumn("City", typeof(string));
                dataTable.Columns.Add(column);

                cityFieldInd = dataTable.Columns["City"].Ordinal;
            }
            cityInd = cityFieldInd;

            foreach (AdHocDataRow row in dataTable.Rows)
            {
                if (postalFieldInd >= 0)
                {
                    string postalCode = GetRowStringValue(row, postalFieldInd);
                    string postalStateCity;
                    if (AdHocSettings.PostalShortStateCity.TryGetValue(postalCode, out postalStateCity))
                    {
                        // The stored value is read as two state characters, one skipped character,
                        // then the city. For example, a value "XX Sometown" gives state "XX" and
                        // city "Sometown".
                        row[stateFieldInd] = postalStateCity.Substring(0, 2);
                        row[cityFieldInd] = postalStateCity.Substring(3);
                    }
                }
            }
        }

        /// <summary>
        /// Collapses the table to one row per state, holding the sum (or, with needAvg, the mean)
        /// of the numeric shading values. Codes are turned into full names through the USA table
        /// before grouping, so a code and its full name fall into the same group. At the end, each
        /// group name is turned back into an uppercase code. The USA tables are used whatever the
        /// map type.
        /// </summary>
        private static void SumStateValues(AdHocDataTable dataTable, int stateFieldInd, int shadingFieldInd, bool needAvg)
        {
            Dictionary<string, int> valueNums = new Dictionary<string, int>();
            Dictionary<string, double> values = new Dictionary<string, double>();

            foreach (AdHocDataRow row in dataTable.Rows)
            {
                string state = GetRowStringValue(row, stateFieldInd).ToLower();

                if (!string.IsNullOrEmpty(state))
                {
                    if (AdHocSettings.ShortStateState.ContainsKey(state))
                        state = AdHocSettings.ShortStateState[state];
                    state = state.ToLower();

                    // A state is registered even if none of its rows has a number, so it comes out
                    // with 0 rather than empty and is not greyed later.
                    if (!values.ContainsKey(state))
                    {
                        values.Add(state, 0);
                        valueNums.Add(state, 0);
                    }

                    object value = GetRowValue(row, shadingFieldInd);

                    if (value != null)
                    {
                        double val;
                        try
                        {
                            val = Convert.ToDouble(value);
                        }
                        catch
                        {
                            // Any value that cannot be converted becomes NaN and is skipped below,
                            // so text or DBNull cells count neither toward the sum nor toward the
                            // divisor.
                            val = double.NaN;
                        }

                        if (!double.IsNaN(val))
                        {
                            values[state] += val;
                            valueNums[state]++;
                        }
                    }
                }
            }

            // The mean divides by the count of numeric values only. For example, rows with 2, 4
            // and an empty cell give a sum of 6 and a count of 2, so the mean is 3. A state with a
            // count of 0 keeps its 0.
            if (needAvg)
            {
                foreach (KeyValuePair<string, int> kvp in valueNums)
                {
                    if (valueNums[kvp.Key] != 0)
                        values[kvp.Key] /= valueNums[kvp.Key];
                }
            }

            // Every other column is lost here; the rebuilt rows carry only the state and shading
            // cells.
            dataTable.Rows.Clear();

            foreach (KeyValuePair<string, double> kvp in values)
            {
                AdHocDataRow row = dataTable.NewRow();
                string stateName = kvp.Key;
                if (AdHocSettings.StateShortState.ContainsKey(stateName))
                    stateName = AdHocSettings.StateShortState[stateName];
                row[stateFieldInd] = stateName.ToUpper();
                row[shadingFieldInd] = kvp.Value;
                dataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Collapses rows to one per state and city pair, keyed as "state_city" in lowercase (for
        /// example "xx_springfield", or "_springfield" when there is no state field). Dot values
        /// are summed, and averaged when the dot field's aggregate is AVG. Shading values are
        /// summed, and averaged when aggregateFunction is AVG. Rows with an empty city are dropped.
        /// Note that the dot field's index is taken from reportFor.Fields.
        /// </summary>
        private static void SumCityValues(AdHocDataTable dataTable, int countryField, int stateFieldInd, int cityFieldInd, int dotValueFieldInd, int shadingFieldInd, StandardAggregateFunction aggregateFunction, Report reportFor)
        {
            Dictionary<string, double> valueSums = new Dictionary<string, double>();
            Dictionary<string, int> valueNums = new Dictionary<string, int>();
            Dictionary<string, double> shadingValueSums = new Dictionary<string, double>();
            Dictionary<string, int> shadingValueNums = new Dictionary<string, int>();

            Dictionary<string, string> stCtCountry = new Dictionary<string, string>();

            Dictionary<string, double> shadingValueCountries = new Dictionary<string, double>();

            foreach (AdHocDataRow row in dataTable.Rows)
            {
                string state = "";

                if (stateFieldInd >= 0)
                {
                    state = GetRowStringValue(row, stateFieldInd).ToLower();

                    // After NormalizeStateField the cell is usually a code, which is not a key
                    // here, so it passes through unchanged. A full name would be turned into its
                    // code.
                    if (AdHocSettings.StateShortState.ContainsKey(state))
                        state = AdHocSettings.StateShortState[state];
                }

                string city = GetRowStringValue(row, cityFieldInd).ToLower();

                if (!string.IsNullOrEmpty(city))
                {
                    string stateCity = state + "_" + city;
                    if (!valueSums.ContainsKey(stateCity))
                    {
                        valueSums.Add(stateCity, 0);
                        valueNums.Add(stateCity, 0);
                        shadingValueSums.Add(stateCity, 0);
                        shadingValueNums.Add(stateCity, 0);

                        // The country of the first row seen for a pair is the one kept, and every
                        // country seen gets a slot in shadingValueCountries.
                        if (countryField >= 0)
                        {
                            string country = GetRowStringValue(row, countryField);
                            stCtCountry.Add(stateCity, country);
                            if (!shadingValueCountries.ContainsKey(country))
                                shadingValueCountries.Add(country, 0);
                        }

                    }
                    object value = GetRowValue(row, dotValueFieldInd);
                    if (value != null)
                    {
                        double val;
                        try
                        {
                            val = Convert.ToDouble(value);
                        }
                        catch
                        {
                            val = double.NaN;
                        }

                        if (!double.IsNaN(val))
                        {
                            valueSums[stateCity] += val;
                            valueNums[stateCity]++;
                        }
                    }

                    if (shadingFieldInd >= 0)
                    {
                        object shadingValue = GetRowValue(row, shadingFieldInd);
                        if (shadingValue != null)
                        {
                            double val;
                            try
                            {
                                val = Convert.ToDouble(shadingValue);
                            }
                            catch
                            {
                                val = double.NaN;
                            }

                            if (!double.IsNaN(val))
                            {
                                shadingValueSums[stateCity] += val;
                                shadingValueNums[stateCity]++;

                                // This assigns rather than adds, so each country ends up with the
                                // last numeric shading value read in row order. That value
                                // overrides the pair's own shading below.
                                if (countryField >= 0)
                                    shadingValueCountries[stCtCountry[stateCity]] = val;
                            }
                        }
                    }
                }
            }

            // The cast assumes the dot field's aggregate is a StandardAggregateFunction. The
            // separate aggregateFunction parameter applies only to shading and may be null.
            if (((StandardAggregateFunction)reportFor.Fields[dotValueFieldInd].AggregateFunction).FunctionKey == StandardAggregateFunctionKey.AVG)
            {
                foreach (KeyValuePair<string, int> kvp in valueNums)
                {
                    if (valueNums[kvp.Key] != 0)
                        valueSums[kvp.Key] /= valueNums[kvp.Key];
                }
            }

            if (aggregateFunction != null && aggregateFunction.FunctionKey == StandardAggregateFunctionKey.AVG)
            {
                foreach (KeyValuePair<string, int> kvp in shadingValueNums)
                {
                    if (shadingValueNums[kvp.Key] != 0)
                        shadingValueSums[kvp.Key] /= shadingValueNums[kvp.Key];
                }
            }

            // As in SumStateValues, the table keeps only the cells written below. The country cell
            // is written only when both shading and country fields exist.
            dataTable.Rows.Clear();

            foreach (KeyValuePair<string, double> kvp in valueSums)
            {
                // The key is split on '_' and only the first two parts are used. The state part is
                // uppercased back to a code and the city part is title-cased.
                string[] stateCityKeys = kvp.Key.Split('_');
                string stateName = stateCityKeys[0];
                string cityName = stateCityKeys[1];

                AdHocDataRow row = dataTable.NewRow();

                if (stateFieldInd >= 0)
                    row[stateFieldInd] = stateName.ToUpper();

                row[cityFieldInd] = Capitalize(cityName);
                row[dotValueFieldInd] = kvp.Value;

                if (shadingFieldInd >= 0)
                    row[shadingFieldInd] = shadingValueSums[kvp.Key];

                if (shadingFieldInd >= 0 && countryField >= 0)
                {
                    string country = stCtCountry[kvp.Key];
                    row[countryField] = country;
                    double shadingVal = (shadingValueCountries.ContainsKey(country)) ? shadingValueCountries[country] : 0;
                    row[shadingFieldInd] = shadingVal;
                }

                dataTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Widens the four auto-zoom extents by the bounding box of each shape that a row names and
        /// that has a non-empty value in shapeValueInd. Rows blanked to DBNull by GreyEmptyShapes,
        /// and names with no shape, are skipped.
        /// </summary>
        private static void BordersByShapes(AdHocDataTable dataTable, int shapeNameInd, int shapeValueInd, Dictionary<string, Borders> borders, ref double autoMinX, ref double autoMinY, ref double autoMaxX, ref double autoMaxY)
        {
            foreach (AdHocDataRow row in dataTable.Rows)
            {
                string shapeName = GetRowStringValue(row, shapeNameInd);
                Borders bordersFromShape;
                if (borders.TryGetValue(shapeName, out bordersFromShape) && !string.IsNullOrEmpty(GetRowStringValue(row, shapeValueInd)))
                {
                    // Change zoom information
                    if (bordersFromShape.MaxX > autoMaxX)
                        autoMaxX = bordersFromShape.MaxX;
                    if (bordersFromShape.MaxY > autoMaxY)
                        autoMaxY = bordersFromShape.MaxY;
                    if (bordersFromShape.MinX < autoMinX)
                        autoMinX = bordersFromShape.MinX;
                    if (bordersFromShape.MinY < autoMinY)
                        autoMinY = bordersFromShape.MinY;
                }
            }
        }

        /// <summary>
        /// Holds a shape's bounding box, built from its points in CreateChildControls. A shape with
        /// no points keeps MinX and MinY at MaxValue and MaxX and MaxY at MinValue, so it can never
        /// widen the auto-zoom extents.
        /// </summary>
        class Borders
        {
            public double MinX;
            public double MaxX;
            public double MinY;
            public double MaxY;
        }

        private static string GetRelativePathFromPath(string basePath, string targetPath)
        {
            string path = "";

            Uri baseUri = new Uri(basePath);
            Uri targetUri = new Uri(targetPath);

            string relative = baseUri.AbsoluteUri.Substring(baseUri.AbsoluteUri.IndexOf(baseUri.Authority) + baseUri.Authority.Length + 1);
            string target = targetUri.AbsoluteUri.Substring(targetUri.AbsoluteUri.IndexOf(targetUri.Authority) + targetUri.Authority.Length + 1);

            string[] posDirs = (relative.LastIndexOf("/") < 0) ? new string[0] : relative.Substring(0, relative.LastIndexOf("/")).ToLower().Split('/');
            for (int j = 0; j < posDirs.Length; j++)
            {
                path += "../";
            }

            path += target;

            return path;
        }

        /// <summary>
        /// Does the whole build, in this order: find fields, add missing columns, normalize, sum
        /// cities, copy and rename shapes, configure the control, add shapes and dot symbols, set
        /// drill-downs, sum, complete and grey states or countries, add the shading rule and
        /// binding, zoom, and describe. If licensing, map initialization or the map type fails, it
        /// returns with no child controls and mapControl left null.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            if (!License.Current.MapsAllowed)
                return;

            if (!AdHocSettings.EnsureMapsInitialized())
                return;

            // Exact, case-sensitive comparisons. Any other MapType is treated as a country-style
            // map in the checks below.
            bool usaMap = report.MapSettings.MapType == "USA";
            bool australiaMap = report.MapSettings.MapType == "Australia";

            // A null MapInfo for this MapType ends the build with no children.
            MapInfo srcMapInfo = AdHocSettings.MapInfoCollection[report.MapSettings.MapType];
            if (srcMapInfo == null)
                return;

            // --------- Exploring report fields --------------

            int countryFieldInd = -1;
            // An index of -1 means the report has no field with that description. If several
            // fields share a description, the last one wins.
            int stateFieldInd = -1;
            int shadingFieldInd = -1;
            int dotSizeFieldInd = -1;
            int longitudeFieldInd = -1;
            int latitudeFieldInd = -1;
            int cityFieldInd = -1;
            int postalFieldInd = -1;

            // A field matches at most one role through the else-if chain. State is recognized only
            // on USA or Australia maps, and Postal only on USA maps, so on other maps those fields
            // are ignored.
            for (int index = 0; index < report.Fields.Count; index++)
            {
                if (report.Fields[index].Description == "Country")
                    countryFieldInd = index;
                else if ((usaMap || australiaMap) && report.Fields[index].Description == "State")
                    stateFieldInd = index;
                else if (report.Fields[index].Description == "ShadingValue")
                    shadingFieldInd = index;
                else if (report.Fields[index].Description == "DotSizeValue")
                    dotSizeFieldInd = index;
                else if (report.Fields[index].Description == "Longitude")
                    longitudeFieldInd = index;
                else if (report.Fields[index].Description == "Latitude")
                    latitudeFieldInd = index;
                else if (report.Fields[index].Description == "City")
                    cityFieldInd = index;
                else if (report.Fields[index].Description == "Postal")
                {
                    if (usaMap)
                        postalFieldInd = index;
                }
            }

            // --------------------------------------------------

            int resStateFieldInd = stateFieldInd;
            // The res* indexes start equal to the report indexes but may point at columns added
            // below. The plain indexes keep meaning "the report itself has this field", and later
            // steps choose between the two deliberately.
            int resCityFieldInd = cityFieldInd;

            bool needAvg = false;
            StandardAggregateFunction shadingAggregateFunction = null;
            // needAvg is passed only to SumStateValues; SumCityValues receives the aggregate
            // function itself.
            if (shadingFieldInd >= 0)
            {
                shadingAggregateFunction = (StandardAggregateFunction)report.Fields[shadingFieldInd].AggregateFunction;
                if (shadingAggregateFunction.FunctionKey == StandardAggregateFunctionKey.AVG)
                    needAvg = true;
            }

            int resShadingFieldInd = shadingFieldInd;
            // Without a shading field a zero column is added, so the shading rule and
            // BordersByShapes always have a column to read.
            if (shadingFieldInd == -1)
                resShadingFieldInd = AddEmptyShadingValueColumn(formatResult);

            if (postalFieldInd >= 0)
                PostalsToStatesCities(formatResult, postalFieldInd, stateFieldInd, cityFieldInd, out resStateFieldInd, out resCityFieldInd);
            
            // Adds an empty State column for USA and Australia maps that still have none after the
            // postal step. State and country normalization follow, and the country pass must
            // finish before the shapes are copied below, because it sets the USA and UK spellings
            // that the copy uses.
            if (resStateFieldInd == -1 && (usaMap || australiaMap))
                resStateFieldInd = AddEmptyStateColumn(formatResult);

            // Normalizing state names
            if (resStateFieldInd >= 0)
                NormalizeStateField(formatResult, resStateFieldInd, usaMap, australiaMap);

            // Normalizing country names
            if (countryFieldInd >= 0)
                NormalizeCountryField(formatResult, countryFieldInd);

            // City normalization runs before SumCityValues so that cities differing only in case
            // or spacing fall into one group.
            if (resCityFieldInd >= 0)
                NormalizeCityField(formatResult, resCityFieldInd);

            // City aggregation needs both a city column (from the report or the postal step) and a
            // dot-size field. It rewrites the table, so every later step sees one row per state
            // and city.
            if (resCityFieldInd >= 0 && dotSizeFieldInd >= 0)
                SumCityValues(formatResult, countryFieldInd, resStateFieldInd, resCityFieldInd, dotSizeFieldInd, resShadingFieldInd, shadingAggregateFunction, report);

            // 'United States' and 'United Kingdom' have to be replaced, if we use non regular names for them in the xml file.
            // They are renamed in this map's copy of the shapes, so the shared shapes keep their names.
            Dictionary<string, string> shapes;
            // The read lock is held only while the shared shape dictionary is copied. Renaming
            // happens on the copy, so other maps keep the standard names.
            using (srcMapInfo.ShapesReadLock)
            {
                shapes = new Dictionary<string, string>(srcMapInfo.Shapes);
                if (shapes.ContainsKey("United States") && _replaceUSA != "United States")
                {
                    // The shape takes the data's spelling. For example, if rows say "USA", the
                    // shape is named "USA", so the country binding and GreyEmptyCountries match
                    // rows that NormalizeCountryField left unchanged.
                    shapes.Add(_replaceUSA, shapes["United States"]);
                    shapes.Remove("United States");
                }
                if (shapes.ContainsKey("United Kingdom") && _replaceUK != "United Kingdom")
                {
                    shapes.Add(_replaceUK, shapes["United Kingdom"]);
                    shapes.Remove("United Kingdom");
                }
            }

            //--------------- Map configuration -----------

            mapControl = new MapControl();

            // The data source is set before the state summing and greying steps further down
            // change formatResult.
            mapControl.DataSource = formatResult.GetDataTable();

            // Starts from the map's full limits. Auto-zoom may narrow them later.
            mapControl.MapLimits.MaximumX = srcMapInfo.MaximumX;
            mapControl.MapLimits.MinimumX = srcMapInfo.MinimumX;
            mapControl.MapLimits.MaximumY = srcMapInfo.MaximumY;
            mapControl.MapLimits.MinimumY = srcMapInfo.MinimumY;

            mapControl.ProjectionCenter.X = srcMapInfo.ProjectionCenterX;
            mapControl.ProjectionCenter.Y = srcMapInfo.ProjectionCenterY;

            mapControl.NavigationPanel.Visible = false;
            mapControl.ZoomPanel.Visible = false;

            mapControl.Parallels.ShowLabels = false;
            mapControl.Parallels.Visible = false;
            mapControl.Meridians.ShowLabels = false;
            mapControl.Meridians.Visible = false;

            mapControl.DistanceScalePanel.Visible = false;

            mapControl.ColorSwatchPanel.NumericLabelFormat = "#,#0";
            mapControl.ColorSwatchPanel.LabelAlignment = Dundas.Maps.WebControl.LabelAlignment.Far;
            mapControl.ColorSwatchPanel.NumericLabelFormat = "#,#0";
            mapControl.ColorSwatchPanel.TitleAlignment = StringAlignment.Far;

            mapControl.ColorSwatchPanel.Location.X = 0;
            mapControl.ColorSwatchPanel.Location.Y = 88.5f;
            mapControl.ColorSwatchPanel.Dock = PanelDockStyle.Top;
            mapControl.ColorSwatchPanel.DockAlignment = DockAlignment.Center;

            // The title is centred only when a label is given; otherwise the Far alignment set
            // above remains.
            if (!string.IsNullOrEmpty(report.MapSettings.ShadingLabel))
            {
                mapControl.ColorSwatchPanel.TitleAlignment = StringAlignment.Center;
                mapControl.ColorSwatchPanel.Title = report.MapSettings.ShadingLabel;
            }

            // In stream mode the control does not write a file. GenerateMapControl saves the image
            // bytes and registers them, and the browser fetches them through the response server
            // URL built here.
            if (StoreMapInMemory)
            {
                mapControl.RenderType = RenderType.Stream;

                // The same GUID becomes the control ID and the fid value. GenerateMapControl
                // registers the bytes under mapControl.ID, so the two must stay equal.
                string imageId = Guid.NewGuid().ToString();
                string imageServer = AdHocSettings.ResponseServerWithDelimiter;

                if (imageServer.ToLower().StartsWith("https:"))
                {
                    string baseUrl = HttpContext.Current.Request.Url.AbsoluteUri.Substring(0, HttpContext.Current.Request.Url.AbsoluteUri.LastIndexOf("/"));
                    Uri targetUri = new Uri(imageServer);
                    string targetUrl = targetUri.AbsoluteUri.Substring(0, targetUri.AbsoluteUri.LastIndexOf("/"));

                    if (baseUrl.ToLower() == targetUrl.ToLower())
                    {
                        imageServer = targetUri.AbsoluteUri.Substring(targetUri.AbsoluteUri.LastIndexOf("/") + 1);
                    }
                    else
                    {
                        imageServer = GetRelativePathFromPath(HttpContext.Current.Request.Url.ToString(), imageServer);
                    }
                }
                else
                {
                    imageServer = imageServer.Replace("//", "////");
                }

                // Chooses the joiner for fid. No '?' means append '?'. A '?' that is not the last
                // character means append '&'. A trailing '?' means nothing is added. For example,
                // "rs.aspx?a=1" gives "rs.aspx?a=1&fid=<guid>".
                if (!imageServer.Contains("?"))
                {
                    imageServer = imageServer + "?";
                }
                else if (imageServer[imageServer.Length - 1] != '?')
                {
                    imageServer = imageServer + "&";
                }

                mapControl.ImageUrl = imageServer + "fid=" + imageId;
                mapControl.ID = imageId;
            }
            else
            {
                // Static mode writes the image under the TempFiles setting. The pattern text is
                // passed to the control as is.
                mapControl.RenderType = RenderType.Static;
                mapControl.ImageUrl = string.Format("{0}/MapPic_#SEQ(300,3)", AdHocSettings.TempFiles);
            }

            // This one layer is not assigned to any shape here; only its zoom-based visibility is
            // configured.
            Dundas.Maps.WebControl.Layer shapeLayer = mapControl.Layers.Add("ShapeLayer");
            // We want the shape layer to ALWAYS display
            // So we set the minimum visiblity to 10 
            // as this will allow the layer to display right away
            shapeLayer.VisibleFromZoom = 10;
            shapeLayer.VisibleToZoom = 20000;
            shapeLayer.Visibility = LayerVisibility.ZoomBased;

            // Shape labels appear only from zoom 100, so they stay hidden at the starting zoom.
            shapeLayer.LabelVisibleFromZoom = 100;

            // Keyed by the final shape name, which is the same form the table holds, so
            // BordersByShapes can look boxes up by cell value.
            Dictionary<string, Borders> borders = new Dictionary<string, Borders>();

            foreach (KeyValuePair<string, string> kvp in shapes)
            {
                Shape formatShape = new Shape();
                formatShape.Name = kvp.Key;

                // USA and Australia shapes are renamed to uppercase short codes to match
                // NormalizeStateField. A shape name missing from the table makes the indexer throw
                // KeyNotFoundException.
                if (usaMap)
                    formatShape.Name = AdHocSettings.StateShortState[formatShape.Name.ToLower()].ToUpper();
                if (australiaMap)
                    formatShape.Name = AdHocSettings.StateShortStateAustralia[formatShape.Name.ToLower()].ToUpper();

                // Setting the encoded data fills ShapeData, whose points are read below.
                formatShape.EncodedShapeData = kvp.Value;

                // Getting shape borders
                Borders shapeBorders = new Borders();
                // The box starts inverted so that the first point sets all four sides.
                shapeBorders.MinX = double.MaxValue;
                shapeBorders.MinY = double.MaxValue;
                shapeBorders.MaxX = double.MinValue;
                shapeBorders.MaxY = double.MinValue;

                // The centre is the plain average of all points across all segments. For example,
                // the points (0,0), (2,0), (2,2) and (0,2) give (1,1). Every segment then gets
                // that same centroid and a signed area of 1.
                MapPoint mapCenter = new MapPoint(0, 0);
                int mapNum = 0;

                foreach (MapPoint mapPoint in formatShape.ShapeData.Points)
                {
                    mapCenter.X += mapPoint.X;
                    mapCenter.Y += mapPoint.Y;
                    mapNum++;

                    if (shapeBorders.MinX > mapPoint.X)
                        shapeBorders.MinX = mapPoint.X;
                    if (shapeBorders.MinY > mapPoint.Y)
                        shapeBorders.MinY = mapPoint.Y;

                    if (shapeBorders.MaxX < mapPoint.X)
                        shapeBorders.MaxX = mapPoint.X;
                    if (shapeBorders.MaxY < mapPoint.Y)
                        shapeBorders.MaxY = mapPoint.Y;
                }

                // Shapes with no points are skipped here, which avoids dividing by zero.
                if (mapNum > 0)
                {
                    double x = mapCenter.X / mapNum;
                    double y = mapCenter.Y / mapNum;
                    for (int segNum = 0; segNum < formatShape.ShapeData.Segments.Length; segNum++)
                    {
                        formatShape.ShapeData.Segments[segNum].PolygonCentroid = new MapPoint(x, y);
                        formatShape.ShapeData.Segments[segNum].PolygonSignedArea = 1;
                    }
                }

                formatShape.TextVisibility = TextVisibility.Show;

                formatShape.Text = "#NAME";

                formatShape.BorderWidth = 1;

                formatShape.BorderColor = Color.DarkGray;
                formatShape.GradientType = GradientType.LeftRight;
                mapControl.Shapes.Add(formatShape);

                // Add throws if two shapes end up with the same name, for example if two source
                // names map to one code.
                borders.Add(formatShape.Name, shapeBorders);
            }

            // The extents start inverted and are widened by dot symbols and BordersByShapes. If
            // any extent is still at its starting value, auto-zoom is skipped.
            double autoMinX = double.MaxValue;
            double autoMaxX = double.MinValue;
            double autoMinY = double.MaxValue;
            double autoMaxY = double.MinValue;

            // Collects a text description of the dots, which is later joined with the shading text
            // for the image description attributes.
            string dotValueData = "";

            // ---------------------- Processing DotSize data to Symbols --------------------------
            if (dotSizeFieldInd >= 0)
            {
                // This header is set only when there is a dot field. Every dot with a name adds
                // "name: value, " to it.
                dotValueData = "Indicator bar data:\r\n";

                // Get directory portion of the url
                string dundasControlPath = AdHocSettings.ReportViewerWithDelimiterFull;
                // The bar image base is taken from DundasImagesPath if that is set. Otherwise the
                // report viewer URL is cut just before the viewer name, giving its directory. In
                // memory mode the host may then be swapped for localhost. After that the resources
                // URL and "image=Map." are added, and a test image is fetched; if that fails, the
                // original host with plain "image=" is used.
                if (string.IsNullOrEmpty(AdHocSettings.DundasImagesPath))
                {
                    dundasControlPath = dundasControlPath.Substring(0, dundasControlPath.IndexOf(AdHocSettings.ReportViewer));

                    string originalUrl = dundasControlPath;
                    if (StoreMapInMemory)
                    {
                        if (ForceLocalhost || !dundasControlPath.StartsWith("https", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var index1 = dundasControlPath.IndexOf("//");
                            if (index1 >= 0)
                            {
                                int index2 = dundasControlPath.IndexOf("/", index1 + 2);
                                var index3 = dundasControlPath.IndexOf(":", index1 + 2);
                                var foundIndex = index2;
                                if (index3 >= 0)
                                {
                                    if (index3 < foundIndex || foundIndex < 0)
                                        foundIndex = index3;
                                }

                                dundasControlPath = dundasControlPath.Substring(0, index1 + 2) + "localhost"
                                    + dundasControlPath.Substring(foundIndex);
                            }
                        }
                    }

                    dundasControlPath = dundasControlPath + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=Map.";
                    // The probe makes a real HTTP request from the server through TryLoadImage and
                    // succeeds only if the response decodes as an image.
                    if (!TryLoadImage(dundasControlPath + "dm_bar0.gif"))
                    {
                        dundasControlPath = originalUrl + AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=";
                    }
                }
                else
                {
                    dundasControlPath = AdHocSettings.DundasImagesPath;
                }

                // Let's find minimum and maximum values of the size field as well as it's name, longitude, latitude and add the values as Dot Size
                double minVal = double.MaxValue;
                // Min and max are taken over convertible dot values only. Rows with empty or
                // non-numeric values neither set the range nor get a symbol.
                double maxVal = double.MinValue;

                foreach (AdHocDataRow row in formatResult.Rows)
                {
                    object dotValue = GetRowValue(row, dotSizeFieldInd);
                    if (dotValue != null)
                    {
                        double val;
                        try
                        {
                            val = Convert.ToDouble(dotValue);
                        }
                        catch
                        {
                            val = double.NaN;
                        }

                        if (!double.IsNaN(val))
                        {
                            if (val > maxVal)
                                maxVal = val;

                            if (val < minVal)
                                minVal = val;
                        }
                    }
                }

                // If all values are equal, the range is widened by 1 so the divisor below is not
                // zero. For example, if every value is 5 the range becomes 5 to 6, and each dot
                // gets step 1.
                if (maxVal == minVal)
                    maxVal += 1;

                // Maps the value range onto 0 to 24, so stepNum below runs from 1 to 25 and picks
                // dm_bar1 to dm_bar25. For example, with min 10 and max 70, stepVal is 0.4, and a
                // value of 40 gives round(12)+1 = 13, which is dm_bar13.gif.
                double stepVal = 24.0 / (maxVal - minVal);

                foreach (AdHocDataRow row in formatResult.Rows)
                {
                    double curDotValue = double.NaN;

                    object dotValue = GetRowValue(row, dotSizeFieldInd);
                    if (dotValue != null)
                    {
                        try
                        {
                            curDotValue = Convert.ToSingle(dotValue);
                        }
                        catch
                        {
                            curDotValue = double.NaN;
                        }
                    }

                    if (!double.IsNaN(curDotValue))
                    {
                        string dotName = "";
                        MapPt dotCoords = null;

                        // Looking for city
                        if (resCityFieldInd >= 0)
                        {
                            // The city is first looked up by "state_city" in ShortStatesCities,
                            // then by the city alone in Cities. In two cases the position is
                            // shifted by the fixed longitude and latitude offsets: the row's state
                            // is "ak" and the state lookup hit, or the city-only lookup hit and
                            // the city exists under "ak_" but under no other state code.
                            MapPt city = null;
                            float longOffset = 0;
                            float latOffset = 0;

                            string dotState = "";
                            if (resStateFieldInd >= 0)
                                dotState = GetRowStringValue(row, resStateFieldInd);

                            string dotCity = GetRowStringValue(row, resCityFieldInd);
                            if (!string.IsNullOrEmpty(dotCity))
                            {
                                string dotCityNorm = dotCity.ToLower();
                                if (!AdHocSettings.ShortStatesCities.TryGetValue(dotState.ToLower() + "_" + dotCityNorm, out city))
                                {
                                    if (AdHocSettings.Cities.TryGetValue(dotCityNorm, out city))
                                    {
                                        if (AdHocSettings.ShortStatesCities.ContainsKey("ak_" + dotCityNorm))
                                        {
                                            bool normalCaseAndCityExist = false;
                                            // Checks every state code other than "ak" for the same
                                            // city. If one exists, the city-only match is used
                                            // without the offset.
                                            foreach (string stateAlias in AdHocSettings.ShortStateState.Keys)
                                            {
                                                if (stateAlias != "ak" && AdHocSettings.ShortStatesCities.ContainsKey(stateAlias + "_" + dotCityNorm))
                                                {
                                                    normalCaseAndCityExist = true;
                                                    break;
                                                }
                                            }

                                            if (!normalCaseAndCityExist)
                                            {
                                                longOffset = 38.53f;
                                                latOffset = -37.35f;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    if (dotState.ToLower() == "ak")
                                    {
                                        longOffset = 38.53f;
                                        latOffset = -37.35f;
                                    }
                                }
                            }

                            // A city found by either lookup gives the position, and its
                            // title-cased name becomes the dot's label.
                            if (city != null)
                            {
                                dotCoords = new MapPt(city.Longitude + longOffset, city.Latitude + latOffset);
                                dotName = Capitalize(dotCity);
                            }
                        }

                        // Taking coordinates from table
                        if (longitudeFieldInd >= 0 && latitudeFieldInd >= 0)
                        {
                            // When both longitude and latitude convert, they replace any city
                            // position, and the label becomes the coordinate text, formatted with
                            // the current culture.
                            float dotLong = float.NaN;

                            object dotLongValue = GetRowValue(row, longitudeFieldInd);
                            if (dotLongValue != null)
                            {
                                try
                                {
                                    dotLong = Convert.ToSingle(dotLongValue);
                                }
                                catch
                                {
                                    dotLong = float.NaN;
                                }
                            }

                            float dotLat = float.NaN;

                            object dotLatValue = GetRowValue(row, latitudeFieldInd);
                            if (dotLatValue != null)
                            {
                                try
                                {
                                    dotLat = Convert.ToSingle(dotLatValue);
                                }
                                catch
                                {
                                    dotLat = float.NaN;
                                }
                            }

                            if (!float.IsNaN(dotLong) && !float.IsNaN(dotLat))
                            {
                                dotCoords = new MapPt(dotLong, dotLat);
                                dotName = "lgt:" + dotLong.ToString() + ", lat:" + dotLat.ToString();
                            }
                        }

                        // A row with a value but no position gets no symbol. Its value has still
                        // been counted in the min and max.
                        if (dotCoords != null)
                        {
                            if (!string.IsNullOrEmpty(dotName))
                                dotValueData = dotValueData + dotName + ": " + curDotValue.ToString() + ", ";

                            // Add symbol
                            Symbol dotSymbol = mapControl.Symbols.Add("");

                            // Symbols get no name. Their position also widens the auto-zoom
                            // extents, even when AutoZoom is off, though the extents are used only
                            // when it is on.
                            int stepNum = (int)Math.Round(stepVal * (curDotValue - minVal)) + 1;
                            dotSymbol.Image = dundasControlPath + "dm_bar" + stepNum.ToString() + ".gif";
                            dotSymbol.Width = 6;
                            dotSymbol.Height = 54;
                            dotSymbol.SetCoordinates(dotCoords.Longitude, dotCoords.Latitude);

                            if (autoMinX > dotCoords.Longitude)
                                autoMinX = dotCoords.Longitude;
                            if (autoMinY > dotCoords.Latitude)
                                autoMinY = dotCoords.Latitude;

                            if (autoMaxX < dotCoords.Longitude)
                                autoMaxX = dotCoords.Longitude;
                            if (autoMaxY < dotCoords.Latitude)
                                autoMaxY = dotCoords.Latitude;

                            // Pixels of this colour in the bar images are drawn transparent.
                            dotSymbol.ImageTransColor = Color.FromArgb(255, 255, 0, 255);

                            // A drill-down is added only when the dot has a label and the dot
                            // field has a target report. ValueDdEffect "Link" opens the target in
                            // a new window. "PopUp", or "Hover" on a mobile device, calls
                            // Modal_ShowPopupDiv. "Hover" on other devices shows a tooltip. In the
                            // format strings, {0} is the server, {4} the report parameter name,
                            // {1} the report name, {5} the separator, {3} the master report and
                            // {2} the ddkvalue.
                            if (!string.IsNullOrEmpty(dotName) && !string.IsNullOrEmpty(report.Fields[dotSizeFieldInd].TargetReport))
                            {
                                string ddkvalue = FiltersToolkit.DdkValueToWebEncoding(dotName);
                                if (report.MapSettings.ValueDdEffect == "Link")
                                {
                                    dotSymbol.Href = AdHocSettings.ReportViewerWithDelimiterFull +
                                                    AdHocSettings.ReportNameParameterName + Utility.ReportNameToWebName(report.Fields[dotSizeFieldInd].TargetReport) + Utility.MasterReport +
                                                    Utility.GetSubMasterReport(report.Name) + AdHocSettings.UrlParametersSeparator +
                                                    "ddkvalue=" + ddkvalue;
                                    dotSymbol.MapAreaAttributes = "TARGET='_blank'";
                                }
                                else if (report.MapSettings.ValueDdEffect == "PopUp" ||
                                    ((Utility.IsMobileDevice) && report.MapSettings.ValueDdEffect == "Hover"))
                                {
                                    string popup = String.Format("javascript: Modal_ShowPopupDiv('{0}{4}{1}{5}mw=1{5}reportonly=1{3}{5}paging=0{5}ddkvalue={2}')",
                                                    AdHocSettings.ResponseServerWithDelimiter,
                                                    Utility.ReportNameToInternalJavascriptName(report.Fields[dotSizeFieldInd].TargetReport),
                                                    ddkvalue,
                                                    Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                                                    AdHocSettings.ReportNameParameterName,
                                                    AdHocSettings.UrlParametersSeparator);
                                    dotSymbol.Href = popup;
                                }
                                else if (report.MapSettings.ValueDdEffect == "Hover" && !Utility.IsMobileDevice)
                                {
                                    // Openning drill down target report on hover
                                    string mousover = String.Format("{0}{4}{1}{5}mw=1{5}reportonly=1{3}{5}paging=0{5}ddkvalue={2}",
                                                    AdHocSettings.ResponseServerWithDelimiter,
                                                    Utility.ReportNameToInternalJavascriptName(report.Fields[dotSizeFieldInd].TargetReport),
                                                    ddkvalue,
                                                    Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                                                    AdHocSettings.ReportNameParameterName,
                                                    AdHocSettings.UrlParametersSeparator);
                                    // Backslashes are doubled because the URL is placed inside a
                                    // single-quoted JavaScript string in the onmouseover
                                    // attribute.
                                    mousover = mousover.Replace("\\", "\\\\");
                                    string attr = "onmouseover=\"DisplayTooltip('" + mousover + "');\" onmouseout=\"DisplayTooltip('');\"";
                                    dotSymbol.MapAreaAttributes = attr;
                                }
                            }
                        }
                    }
                }

                // The legend has a fixed size and shows five large bar images, steps 1, 7, 13, 19
                // and 25, each labelled with the value that step stands for.
                mapControl.Legends.Add("Legend1");
                mapControl.Legends["Legend1"].Title = "";
                mapControl.Legends["Legend1"].Dock = PanelDockStyle.Top;
                mapControl.Legends["Legend1"].DockAlignment = DockAlignment.Center;
                mapControl.Legends["Legend1"].DockedInsideViewport = false;
                mapControl.Legends["Legend1"].LegendStyle = LegendStyle.Row;
                mapControl.Legends["Legend1"].AutoSize = false;
                mapControl.Legends["Legend1"].SetSizeInPixels(new SizeF(200, 61));
                if (!string.IsNullOrEmpty(report.MapSettings.IndicatorLabel))
                {
                    mapControl.Legends["Legend1"].TitleAlignment = StringAlignment.Center;
                    mapControl.Legends["Legend1"].Title = report.MapSettings.IndicatorLabel;
                }
                for (int stepNum = 1; stepNum < 26; stepNum += 6)
                {
                    LegendItem item = mapControl.Legends["Legend1"].Items.Add("");
                    item.Image = dundasControlPath + "dm_bar" + stepNum.ToString() + "_lg.gif";
                    item.ItemStyle = LegendItemStyle.ImageAndText;
                    item.ImageWrapMode = MapImageWrapMode.Unscaled;
                    item.MarkerHeight = 32;
                    item.MarkerWidth = 6;
                    // Each label is minVal + step × range / 25. When the range is over 10, the
                    // value is rounded to an int and, above 100, kept to two significant digits by
                    // repeated division by 10 and multiplication back, using banker's rounding.
                    // For example, with min 0 and max 1234, step 7 gives 345.52, which becomes
                    // 346, then 35, then 350.
                    double val = minVal + stepNum * (maxVal - minVal) / 25.0;
                    if (maxVal - minVal > 10)
                    {
                        int intVal = (int)Math.Round(val);
                        if (intVal > 100)
                        {
                            int power10 = 0;
                            for (; intVal > 100; intVal = (int)Math.Round(intVal / 10.0))
                                power10++;

                            for (int curPower10 = 0; curPower10 < power10; curPower10++)
                                intVal *= 10;
                        }
                        item.Text = intVal.ToString();
                    }
                    else
                        item.Text = val.ToString();
                }

                // Replaces the last ", " with ".\r\n". If no dot had a label, the two characters
                // cut are the header's own line break.
                dotValueData = dotValueData.Substring(0, dotValueData.Length - 2) + ".\r\n";
            }
            // ----------------------------------------------------------------

            // ---------------- Adding drill down to shapes ---------

            if (shadingFieldInd != -1 && !string.IsNullOrEmpty(report.Fields[shadingFieldInd].TargetReport))
            {
                // Every shape gets a drill-down, whether or not it has data. Greying runs after
                // this loop and clears Href and MapAreaAttributes on empty shapes, so this loop
                // must stay before it.
                foreach (Shape shape in mapControl.Shapes)
                {
                    string ddkvalue = FiltersToolkit.DdkValueToWebEncoding(shape.Name);
                    if (report.MapSettings.ShadingDdEffect == "Link")
                    {
                        shape.Href = AdHocSettings.ReportViewerWithDelimiterFull +
                                        AdHocSettings.ReportNameParameterName + Utility.ReportNameToWebName(report.Fields[shadingFieldInd].TargetReport) + Utility.MasterReport +
                                        Utility.GetSubMasterReport(report.Name) + AdHocSettings.UrlParametersSeparator +
                                        "ddkvalue=" + ddkvalue;
                        shape.MapAreaAttributes = "TARGET='_blank'";
                    }
                    else if (report.MapSettings.ShadingDdEffect == "PopUp" ||
                            (report.MapSettings.ShadingDdEffect == "Hover" && Utility.IsMobileDevice))
                    {
                        string popup = String.Format("javascript: Modal_ShowPopupDiv('{0}{4}{1}{5}mw=1{5}reportonly=1{3}{5}paging=0{5}ddkvalue={2}')",
                                        AdHocSettings.ResponseServerWithDelimiter,
                                        Utility.ReportNameToInternalJavascriptName(report.Fields[shadingFieldInd].TargetReport),
                                        ddkvalue,
                                        Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                                        AdHocSettings.ReportNameParameterName,
                                        AdHocSettings.UrlParametersSeparator);

                        shape.Href = popup;
                    }
                    else if (report.MapSettings.ShadingDdEffect == "Hover" && !Utility.IsMobileDevice)
                    {
                        // Openning drill down target report on hover
                        string mousover = String.Format("{0}{4}{1}{5}mw=1{5}reportonly=1{3}{5}paging=0{5}ddkvalue={2}",
                                        AdHocSettings.ResponseServerWithDelimiter,
                                        Utility.ReportNameToInternalJavascriptName(report.Fields[shadingFieldInd].TargetReport),
                                        ddkvalue,
                                        Utility.MasterReport + Utility.GetSubMasterReport(report.Name),
                                        AdHocSettings.ReportNameParameterName,
                                        AdHocSettings.UrlParametersSeparator);
                        
                        // The hover tooltip also toggles the control's own tooltip through
                        // DisplayMapNativeToolTip.
                        string attr = "onmouseover=\"DisplayTooltip('" + mousover + "');DisplayMapNativeToolTip(this, false);\" onmouseout=\"DisplayTooltip('');DisplayMapNativeToolTip(this, true);\"";
                        shape.MapAreaAttributes = attr;
                    }
                }
            }

            // --------------- Processing Shading data to display shapes with selected color -----

            // Preparations
            if (stateFieldInd >= 0)
            {
                // Sum values from the same state together
                SumStateValues(formatResult, stateFieldInd, resShadingFieldInd, needAvg);
            }

            // If there is no shading field then complete every state with 0 as the shading value
            if (shadingFieldInd == -1 && stateFieldInd >= 0)
            {
                // Adding the shading values to all the states.
                // Those values will be "greyed" by rules below.
                CompleteStates(formatResult, stateFieldInd, resShadingFieldInd, usaMap, australiaMap);
            }

            // Before this, SumStateValues (run only when the report itself has a State field) has
            // collapsed the rows to one per state, and, without a shading field, CompleteStates
            // has added zero rows for missing states. State greying needs a real shading field and
            // a real state field, so a State column added by the postal step is never completed or
            // greyed.
            if ((usaMap || australiaMap) && shadingFieldInd >= 0 && stateFieldInd >= 0)
                GreyEmptyStates(formatResult, stateFieldInd, resShadingFieldInd, mapControl.Shapes, usaMap, australiaMap);

            // Applies to every map type except USA, including Australia, whenever a country field
            // and a shading field exist.
            if (!usaMap && shadingFieldInd >= 0 && countryFieldInd >= 0)
                GreyEmptyCountries(formatResult, countryFieldInd, resShadingFieldInd, mapControl.Shapes);

            // Configure shape color and grouping
            ShapeRule rule = new ShapeRule();
            // Equal-interval grouping over the ShadingValue data. Cells set to DBNull by greying
            // are skipped by the rule, so the grey colour stays on those shapes.
            rule.ColoringMode = ColoringMode.ValueBased;
            rule.GradientType = GradientType.LeftRight;
            rule.SecondaryColor = Color.WhiteSmoke;
            rule.DataGrouping = DataGrouping.EqualInterval;
            rule.ShowInColorSwatch = true;
            rule.Name = "ShadingShapeRule";
            rule.ShapeField = "ShadingValue";
            if (shadingFieldInd != -1)
            {
                Color fillFromColor;
                try
                {
                    // The colour is parsed as a KnownColor name. Any failure (null, empty or
                    // unknown) falls back to white for FromColor and red for ToColor.
                    fillFromColor = Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), report.MapSettings.FillFromColor));
                }
                catch
                {
                    fillFromColor = Color.FromArgb(255, 255, 255, 255);
                }

                Color fillToColor;
                try
                {
                    fillToColor = Color.FromKnownColor((KnownColor)Enum.Parse(typeof(KnownColor), report.MapSettings.FillToColor));
                }
                catch
                {
                    fillToColor = Color.FromArgb(255, 255, 0, 0);
                }

                rule.FromColor = fillFromColor;
                rule.ToColor = fillToColor;
                rule.ColorCount = 5;

                mapControl.ColorSwatchPanel.Visible = true;
                mapControl.ColorSwatchPanel.DockAlignment = DockAlignment.Center;
                mapControl.ColorSwatchPanel.DockedInsideViewport = false;
                mapControl.ColorSwatchPanel.Dock = PanelDockStyle.Top;
            }
            else
            {
                // Without real shading every shape holds 0, and both colours are the same fixed
                // colour, so all shapes look alike and the swatch is hidden.
                rule.FromColor = Color.FromArgb(255, 68, 139, 173);
                rule.ToColor = Color.FromArgb(255, 68, 139, 173);
                rule.ColorCount = 2;

                mapControl.ColorSwatchPanel.Visible = false;
            }

            mapControl.ShapeRules.Add(rule);

            // Configure data binding for the rule
            ShapeDataBindingRule bindingRule = new ShapeDataBindingRule();
            // The binding field names the table column used to match rows to shapes.
            bindingRule.Name = "ShadingValueDataBindingRule";

            bool canBind = false;
            // State binding needs a State field from the report. For an Australia map with both
            // State and Country fields, the Country branch below runs afterwards, so the binding
            // field ends up as "Country".
            if ((usaMap || australiaMap) && stateFieldInd >= 0)
            {
                canBind = true;
                bindingRule.BindingField = "State";
                if (shadingFieldInd >= 0)
                    BordersByShapes(formatResult, resStateFieldInd, resShadingFieldInd, borders, ref autoMinX, ref autoMinY, ref autoMaxX, ref autoMaxY);
            }
            if (!usaMap && countryFieldInd >= 0)
            {
                canBind = true;
                bindingRule.BindingField = "Country";

                // Unlike the state branch, this runs even without a shading field. The added zero
                // column holds "0", which is not empty, so every matched country widens the
                // extents.
                BordersByShapes(formatResult, countryFieldInd, resShadingFieldInd, borders, ref autoMinX, ref autoMinY, ref autoMaxX, ref autoMaxY);
            }

            if (canBind)
                mapControl.DataBindingRules.Add(bindingRule);

            // If there are no borders, then zooming can't work and mustn't work
            bool bordersNotExist = (autoMaxX == double.MinValue || autoMaxY == double.MinValue || autoMinX == double.MaxValue || autoMinY == double.MaxValue);

            // --------- Changing map limits (zooming) ------------
            if (report.MapSettings.AutoZoom && !bordersNotExist)
            {
                // An extent outside the map's limits is moved to 1 unit inside the nearest limit,
                // so the zoom stays within the map.
                if (autoMinX < mapControl.MapLimits.MinimumX || autoMinX > mapControl.MapLimits.MaximumX)
                    autoMinX = mapControl.MapLimits.MinimumX + 1;
                if (autoMaxX < mapControl.MapLimits.MinimumX || autoMaxX > mapControl.MapLimits.MaximumX)
                    autoMaxX = mapControl.MapLimits.MaximumX - 1;

                if (autoMinY < mapControl.MapLimits.MinimumY || autoMinY > mapControl.MapLimits.MaximumY)
                    autoMinY = mapControl.MapLimits.MinimumY + 1;
                if (autoMaxY < mapControl.MapLimits.MinimumY || autoMaxY > mapControl.MapLimits.MaximumY)
                    autoMaxY = mapControl.MapLimits.MaximumY - 1;

                // Finding whether we have to increase the width and height
                double zoomWidth = Math.Abs(autoMaxX - autoMinX);
                // A span under 3 units is padded equally on both sides to exactly 3, and then a
                // margin of 1 is added on every side. For example, a width of 1 from 10 to 11
                // becomes 9 to 12, and the limits are set to 8 and 13.
                double zoomHeight = Math.Abs(autoMaxY - autoMinY);

                double widthZoomX = (3 - zoomWidth) / 2;
                double heightZoomY = (3 - zoomHeight) / 2;

                if (widthZoomX > 0)
                {
                    autoMinX = autoMinX - widthZoomX;
                    autoMaxX = autoMaxX + widthZoomX;
                }

                if (heightZoomY > 0)
                {
                    autoMinY = autoMinY - heightZoomY;
                    autoMaxY = autoMaxY + heightZoomY;
                }

                mapControl.MapLimits.MinimumX = autoMinX - 1;
                mapControl.MapLimits.MaximumX = autoMaxX + 1;

                mapControl.MapLimits.MinimumY = autoMinY - 1;
                mapControl.MapLimits.MaximumY = autoMaxY + 1;

                // The projection centre moves to the middle of the padded area, matching the new
                // limits.
                mapControl.ProjectionCenter.X = (autoMinX + autoMaxX) / 2;
                mapControl.ProjectionCenter.Y = (autoMinY + autoMaxY) / 2;
            }

            // --------------------------------------------
            string shadingData = "";

            // Each row with a non-empty shading value adds "key: value, ". Greyed rows hold DBNull
            // there and so are left out.
            if (shadingFieldInd != -1)
            {
                shadingData = "Shading data:\r\n";

                for (int rowNum = 0; rowNum < formatResult.Rows.Count; rowNum++)
                {
                    // The row is read by the binding field's name. The key is empty if no binding
                    // rule field was set, which happens for shading without a state or country column.
                    string shadingKey = canBind ? formatResult.Rows[rowNum][bindingRule.BindingField].ToString() : "";
                    // Rows are read by index and by binding column name, so this relies on
                    // formatResult still having the column named by BindingField.
                    string shadingValue = (formatResult.Rows[rowNum][resShadingFieldInd].GetType() != typeof(DBNull)) ?
                                            formatResult.Rows[rowNum][resShadingFieldInd].ToString() : "";

                    if (!string.IsNullOrEmpty(shadingValue))
                        shadingData = shadingData + shadingKey + ": " + shadingValue + ", ";
                }

                // Ends the shading text with ".\r\n", in the same way as the dot text.
                shadingData = shadingData.Substring(0, shadingData.Length - 2) + ".\r\n";
            }

            if (!string.IsNullOrEmpty(dotValueData))
                shadingData = shadingData + dotValueData;

            // Removes the final "\r\n" from the combined description, whichever section came last.
            if (shadingData.Length >= 2)
                shadingData = shadingData.Substring(0, shadingData.Length - 2);

            // The same description is written to alt, title and longdesc only when image
            // descriptions are enabled.
            if (AdHocSettings.UseImageDescriptions)
            {
                mapControl.Attributes["alt"] = shadingData;
                mapControl.Attributes["title"] = shadingData;
                mapControl.Attributes["longdesc"] = shadingData;
            }

            // Fixed size, matching the Width and Height given to the image generator in
            // GenerateMapControl.
            mapControl.Width = 700;
            mapControl.Height = 500;

            mapControl.Viewport.EnablePanning = true;

            mapControl.Style.Add(HtmlTextWriterStyle.Display, "block");
            mapControl.Style.Add(HtmlTextWriterStyle.Margin, "0 auto");

            // The map is wrapped in a centred div, followed by a script that runs
            // ReportScripting's post-render handlers if that object exists.
            Controls.Add(new LiteralControl("<DIV align = \"center\">"));
            Controls.Add(mapControl);

            Controls.Add(new LiteralControl("<SCRIPT type='text/javascript'>if(window.ReportScripting){ ReportScripting.registerPostRenderHandlers(); }</SCRIPT>"));
            Controls.Add(new LiteralControl("</DIV>"));
        }

        /// <summary>
        /// Succeeds only if the URL answers and the body decodes as an image. Any exception,
        /// whether from the network or from decoding, gives false.
        /// </summary>
        private bool TryLoadImage(string url)
        {
            try
            {
                System.Drawing.Image.FromStream(WebRequest.Create(url).GetResponse().GetResponseStream());
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Builds the children if needed, then renders. Any exception is caught and dropped, so the
        /// page keeps rendering without the map; output already written stays.
        /// </summary>
        protected override void Render(System.Web.UI.HtmlTextWriter writer)
        {
            try
            {
                EnsureChildControls();
                base.Render(writer);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// In memory mode the map is built immediately so its image bytes exist before the page is
        /// sent. In disk mode the control is returned unbuilt and CreateChildControls runs when it
        /// renders.
        /// </summary>
        public static System.Web.UI.Control GenerateMapControl(Report report, AdHocDataTable formatResult)
        {
            if (StoreMapInMemory)
            {
                DundasMap mapHolder = new DundasMap(report, formatResult);
                mapHolder.EnsureChildControls();

                using (MemoryStream stream = new MemoryStream())
                {
                    // The image is saved as bytes and registered under mapControl.ID, the GUID
                    // that the control's ImageUrl requests through fid. The entry name becomes
                    // "map_Map.png", with a size of 700 by 500.
                    mapHolder.mapControl.SaveAsImage(stream);
                    var s = "Map.png";
                    ResponseServer.Add(new Controls.ImageContentGenerator(mapHolder.mapControl.ID, stream.ToArray(), "map_" + s, "png")
                        {
                            Width = Convert.ToInt32(700),
                            Height = Convert.ToInt32(500),
                        });
                }
                return mapHolder;
            }
            else
            {
                return new DundasMap(report, formatResult);
            }
        }
    }
}
