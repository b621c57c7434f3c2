/*
 * Fills gaps in a grouped, sorted report result so that every period of a date grouping appears.
 * It inserts rows that carry the missing key and zeros in the numeric columns.
 * PerformDataInterpolation picks the one field flagged with InsertZeroValues and builds metadata
 * for the key range taken from the table's first and last rows. It expands that range into the
 * full list of expected keys, then merges the list into the table in place. Each of the three
 * metadata kinds (integers, year-part strings, DateTime months or days) has its own pair of
 * PrepareInterpolationValues and InterpolateData overloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Teltera.AdHoc.ReportOutputGenerators.Datainterpolation
{
    internal static class DataInterpolator
    {
        #region High-level functions

        /// <summary>
        /// Only the first field with a sort order decides the answer; later sorted fields are never
        /// examined. When updateFieldFlag is true and that field qualifies, its InsertZeroValues is
        /// set, which is what later makes PerformDataInterpolation act on it.
        /// </summary>
        internal static bool CanBeInterpolated(Report report, bool updateFieldFlag)
        {
            if (AdHocSettings.MaxVersion < 8)
            {
                return false;
            }

            // With no sorted field at all, the loop ends and the method returns false.
            for (var i = 0; i < report.Fields.Count; i++)
            {
                var field = report.Fields[i];
                if (field.OrderType != OrderType.NONE)
                {
                    if (CanBeInterpolatedBy(field))
                    {
                        if (updateFieldFlag)
                        {
                            field.InsertZeroValues = true;
                        }
                        return true;
                    }
                    // The first sorted field does not qualify, so the search stops here instead of
                    // trying other sorted fields.
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// A field qualifies only if it is sorted, its column belongs to the DateTime type group,
        /// and its aggregate key is one of the ten date groupings that PrepareInterpolationMetadata
        /// knows how to expand.
        /// </summary>
        internal static bool CanBeInterpolatedBy(Field field)
        {
            if (field.OrderType == OrderType.NONE)
            {
                return false;
            }

            if (Utility.GetSqlTypeGroup(field.DbColumn.SqlType) != Database.SqlTypeGroup.DateTime)
            {
                return false;
            }

            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_MONTH_NAME.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_MONTH.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DAY.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DAY_OF_WEEK.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_QUARTER.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_WEEK.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH_NAME.ToString())
            {
                return true;
            }
            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DATE.ToString())
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Internal helper function

        /// <summary>
        /// Used by the descending case to exchange the start and finish of a numeric range through
        /// ref fields.
        /// </summary>
        static void SwapValues<T>(ref T value1, ref T value2)
        {
            T tmp = value1;
            value1 = value2;
            value2 = tmp;
        }

        /// <summary>
        /// Returns the column indexes whose SQL type group is Money, Numeric or Real; these are the
        /// columns an inserted row fills with zero. The list is built eagerly, so it reflects the
        /// fields at the moment of the call.
        /// </summary>
        static IEnumerable<int> EnumerateNumericFields(FieldCollection reportFields)
        {
            var numericFields = new List<int>();

            for (var i = 0; i < reportFields.Count; i++)
            {
                var columnType = Utility.GetSqlTypeGroup(reportFields[i].DbColumn.SqlType);
                if (columnType == Database.SqlTypeGroup.Money ||
                    columnType == Database.SqlTypeGroup.Numeric ||
                    columnType == Database.SqlTypeGroup.Real)
                {
                    numericFields.Add(i);
                }
            }

            return numericFields;
        }

        /// <summary>
        /// Returns false for unflagged fields. A flagged field that is not grouped and sorted, or
        /// whose type group is neither Numeric nor DateTime, throws instead, which aborts the whole
        /// interpolation pass.
        /// </summary>
        static bool InterpolationNeeded(Field field)
        {
            if (!field.InsertZeroValues)
            {
                return false;
            }

            if (!field.AggregateFunction.IsGroup || field.OrderType == OrderType.NONE)
            {
                throw new Exception("Interpolation requires grouping and sorting to be used for field.");
            }

            var typeGroup = Utility.GetSqlTypeGroup(field.DbColumn.SqlType);
            switch (typeGroup)
            {
                case Database.SqlTypeGroup.Numeric:
                case Database.SqlTypeGroup.DateTime:
                    return true;

                default:
                    throw new Exception("Interpolation is possible only for Integer and DateTime fields.");
            }
        }

        /// <summary>
        /// Chooses the metadata kind and range from the aggregate key. Calendar parts with a fixed
        /// span use fixed bounds (months 1..12, days 1..31, weekdays 1..7). Open-ended groupings
        /// take the first and last table rows as the ends, so the table must already be sorted on
        /// this column. An unrecognised key yields null, which the caller turns into an exception.
        /// </summary>
        static InterpolationMetadata PrepareInterpolationMetadata(Field field, int fieldInd, DataTable table)
        {
            InterpolationMetadata opt = null;

            if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_MONTH_NAME.ToString())
            {
                opt = new NumericInterpolationMetadata(1, 1, 12);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_MONTH.ToString())
            {
                opt = new NumericInterpolationMetadata(1, 1, 12);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DAY.ToString())
            {
                opt = new NumericInterpolationMetadata(1, 1, 31);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DAY_OF_WEEK.ToString())
            {
                opt = new NumericInterpolationMetadata(1, 1, 7);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_QUARTER.ToString())
            {
                // Quarter keys are parsed as "year-part" strings, with no leading zero and parts
                // 1..4, e.g. "2020-3".
                opt = new PartOfYearInterpolationMetadata(true, new PartOfYear((string)table.Rows[0][fieldInd], false, 4, '-'), new PartOfYear((string)table.Rows[table.Rows.Count - 1][fieldInd], false, 4, '-'));
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR.ToString())
            {
                // The year column must hold boxed int values here; any other type fails the cast.
                opt = new NumericInterpolationMetadata(1, (int)table.Rows[0][fieldInd], (int)table.Rows[table.Rows.Count - 1][fieldInd]);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_WEEK.ToString())
            {
                // Week keys are "year:part" strings with a zero-padded part and parts 1..53, e.g.
                // "2020:05".
                opt = new PartOfYearInterpolationMetadata(true, new PartOfYear((string)table.Rows[0][fieldInd], true, 53, ':'), new PartOfYear((string)table.Rows[table.Rows.Count - 1][fieldInd], true, 53, ':'));
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH.ToString())
            {
                // Both year-and-month groupings step one month at a time between the DateTime
                // values of the first and last rows.
                opt = new DatetimeInterpolationMetadata(DateIntervalType.Month, 1, (DateTime)table.Rows[0][fieldInd], (DateTime)table.Rows[table.Rows.Count - 1][fieldInd]);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_YEAR_AND_MONTH_NAME.ToString())
            {
                opt = new DatetimeInterpolationMetadata(DateIntervalType.Month, 1, (DateTime)table.Rows[0][fieldInd], (DateTime)table.Rows[table.Rows.Count - 1][fieldInd]);
            }
            else if (field.AggregateFunctionKey == StandardAggregateFunctionType.GROUP_BY_DATE.ToString())
            {
                opt = new DatetimeInterpolationMetadata(DateIntervalType.Day, 1, (DateTime)table.Rows[0][fieldInd], (DateTime)table.Rows[table.Rows.Count - 1][fieldInd]);
            }

            if (opt != null)
            {
                // For descending order the walk must run from high to low. A fixed numeric range
                // such as month 1..12 is swapped to 12..1, and the step becomes -1. A year range
                // read from a descending table is already high-to-low, so it only gets the negated
                // step. Part-of-year and DateTime ranges come from the rows and therefore only
                // change direction.
                if (field.OrderType == OrderType.DESC)
                {
                    if (opt is NumericInterpolationMetadata)
                    {
                        if (((NumericInterpolationMetadata)opt).StartValue < ((NumericInterpolationMetadata)opt).FinishValue)
                        {
                            SwapValues(ref ((NumericInterpolationMetadata)opt).StartValue, ref ((NumericInterpolationMetadata)opt).FinishValue);
                        }

                        ((NumericInterpolationMetadata)opt).Interval = -((NumericInterpolationMetadata)opt).Interval;
                    }
                    else if (opt is PartOfYearInterpolationMetadata)
                    {
                        ((PartOfYearInterpolationMetadata)opt).InterpolateForward = false;
                    }
                    else if (opt is DatetimeInterpolationMetadata)
                    {
                        ((DatetimeInterpolationMetadata)opt).Interval = -((DatetimeInterpolationMetadata)opt).Interval;
                    }
                }
            }

            return opt;
        }

        /// <summary>
        /// Walks from StartValue by Interval and keeps each value while it gets strictly closer to
        /// FinishValue, so FinishValue itself is included. For 12 to 1 with step -1, curr starts at
        /// 13 (distance 12), then 12..1 are added, and 0 (distance 1) stops the loop. When start
        /// equals finish, exactly one value results.
        /// </summary>
        static void PrepareInterpolationValues(NumericInterpolationMetadata metadata)
        {
            metadata.InterpolationValues.Clear();

            // Starting one step before StartValue lets the loop add StartValue on its first pass.
            int curr = metadata.StartValue - metadata.Interval;
            int currDistance = Math.Abs(curr - metadata.FinishValue);

            for (; ; )
            {
                curr += metadata.Interval;
                int itemDistance = Math.Abs(curr - metadata.FinishValue);

                // A step that does not shrink the distance means FinishValue was passed, so the
                // walk ends.
                if (itemDistance >= currDistance)
                {
                    break;
                }

                currDistance = itemDistance;
                metadata.InterpolationValues.Add(curr);
            }
        }

        /// <summary>
        /// Produces the Text of every part from StartValue through FinishValue in the chosen
        /// direction. For quarters "2020-3" to "2021-2" forward, the list is "2020-3", "2020-4",
        /// "2021-1", "2021-2".
        /// </summary>
        static void PrepareInterpolationValues(PartOfYearInterpolationMetadata metadata)
        {
            metadata.InterpolationValues.Clear();

            var curr = metadata.StartValue;
            // Stepping once the opposite way first makes the loop emit StartValue as its first
            // entry.
            curr = metadata.InterpolateForward ? curr.Backward : curr.Forward;

            // Match compares only year and part, so the stop test is unaffected by formatting.
            while (!curr.Match(metadata.FinishValue))
            {
                curr = metadata.InterpolateForward ? curr.Forward : curr.Backward;
                metadata.InterpolationValues.Add(curr.Text);
            }
        }

        /// <summary>
        /// Lists each month or day from StartValue through FinishValue, stepping by Interval. For
        /// January to March 2020 monthly, curr starts at December 2019, and January, February and
        /// March are added before the March check breaks. Added values keep StartValue's time of
        /// day, and AddMonths clamps the day to the month's length.
        /// </summary>
        static void PrepareInterpolationValues(DatetimeInterpolationMetadata metadata)
        {
            metadata.InterpolationValues.Clear();

            var curr = metadata.StartValue;

            if (metadata.IntervalType == DateIntervalType.Month)
            {
                curr = curr.AddMonths(-metadata.Interval);
            }
            else if (metadata.IntervalType == DateIntervalType.Day)
            {
                curr = curr.AddDays((double)(-metadata.Interval));
            }

            // The finish test runs before each step, so the value equal to FinishValue is added on
            // the previous pass and then ends the loop.
            for (; ; )
            {
                // Month steps compare only year and month, so a clamped day of month does not
                // prevent the match.
                if (metadata.IntervalType == DateIntervalType.Month &&
                    curr.Year == metadata.FinishValue.Year &&
                    curr.Month == metadata.FinishValue.Month)
                {
                    break;
                }

                if (metadata.IntervalType == DateIntervalType.Day &&
                    curr.Year == metadata.FinishValue.Year &&
                    curr.Month == metadata.FinishValue.Month &&
                    curr.Day == metadata.FinishValue.Day)
                {
                    break;
                }


                if (metadata.IntervalType == DateIntervalType.Month)
                {
                    curr = curr.AddMonths(metadata.Interval);
                }
                else if (metadata.IntervalType == DateIntervalType.Day)
                {
                    curr = curr.AddDays((double)metadata.Interval);
                }

                metadata.InterpolationValues.Add(curr);
            }
        }

        /// <summary>
        /// Merges the expected keys into the sorted table with two cursors: i over expected values
        /// and j over table rows. A missing key gets a new row inserted at j. For rows keyed 1 and
        /// 3 and expected 1, 2, 3, a row for 2 is inserted at index 1. Columns outside
        /// numericFields keep whatever NewRow gives them.
        /// </summary>
        static void InterpolateData(NumericInterpolationMetadata metadata, DataTable table, int columnInd, IEnumerable<int> numericFields)
        {
            int i = 0;
            int j = 0;

            // Rows whose key is DBNull at the front of the table are stepped over, so they stay
            // ahead of the filled sequence.
            for (; (j < table.Rows.Count) && (table.Rows[j][columnInd] is DBNull); j++)
                ;

            for (; i < metadata.InterpolationValues.Count; i++)
            {
                // The key column must hold boxed int values; the DBNull test before the cast keeps
                // a null row from reaching it.
                if ((j >= table.Rows.Count) || (table.Rows[j][columnInd] is DBNull) || ((int)table.Rows[j][columnInd] != metadata.InterpolationValues[i]))
                {
                    // Inserting new row

                    var newRow = table.NewRow();
                    newRow[columnInd] = metadata.InterpolationValues[i];

                    // The key column is skipped even when it is itself numeric, so the inserted
                    // row keeps its interpolated key instead of 0.
                    foreach (var field in numericFields)
                    {
                        if (field != columnInd)
                        {
                            newRow[field] = 0;
                        }
                    }

                    // Inserting at j keeps the table in key order, and the skip loop below then
                    // moves past the new row.
                    table.Rows.InsertAt(newRow, j);
                }

                // Advances past every row carrying the current key, so duplicate keys are consumed
                // together before the next expected value.
                for (; (j < table.Rows.Count) && !(table.Rows[j][columnInd] is DBNull) && ((int)table.Rows[j][columnInd] == metadata.InterpolationValues[i]); j++)
                    ;
            }

        }

        /// <summary>
        /// Same two-cursor merge as the numeric overload, comparing the column's string value with
        /// the generated Text. There is no DBNull handling here, so each compared key must be a
        /// string.
        /// </summary>
        static void InterpolateData(PartOfYearInterpolationMetadata metadata, DataTable table, int columnInd, IEnumerable<int> numericFields)
        {
            int i = 0;
            int j = 0;

            for (; i < metadata.InterpolationValues.Count; i++)
            {
                if ((j >= table.Rows.Count) || ((string)table.Rows[j][columnInd] != metadata.InterpolationValues[i]))
                {
                    // Inserting new row

                    var newRow = table.NewRow();
                    newRow[columnInd] = metadata.InterpolationValues[i];

                    foreach (var field in numericFields)
                    {
                        if (field != columnInd)
                        {
                            newRow[field] = 0;
                        }
                    }

                    table.Rows.InsertAt(newRow, j);
                }

                for (; (j < table.Rows.Count) && ((string)table.Rows[j][columnInd] == metadata.InterpolationValues[i]); j++)
                    ;
            }
        }

        /// <summary>
        /// Same two-cursor merge for DateTime keys. A row counts as present when its year and month
        /// match (Month) or its year, month and day match (Day). Time of day is ignored.
        /// </summary>
        static void InterpolateData(DatetimeInterpolationMetadata metadata, DataTable table, int columnInd, IEnumerable<int> numericFields)
        {
            int i = 0;
            int j = 0;

            for (; i < metadata.InterpolationValues.Count; i++)
            {
                // correct search

                var reportValueFuture = true;

                // Past the end of the table, every remaining expected value is appended as a new
                // row.
                if (j >= table.Rows.Count)
                {
                    reportValueFuture = true;
                }
                else if (metadata.IntervalType == DateIntervalType.Month &&
                            ((DateTime)table.Rows[j][columnInd]).Year == metadata.InterpolationValues[i].Year &&
                            ((DateTime)table.Rows[j][columnInd]).Month == metadata.InterpolationValues[i].Month)
                {
                    reportValueFuture = false;
                }
                else if (metadata.IntervalType == DateIntervalType.Day &&
                            ((DateTime)table.Rows[j][columnInd]).Year == metadata.InterpolationValues[i].Year &&
                            ((DateTime)table.Rows[j][columnInd]).Month == metadata.InterpolationValues[i].Month &&
                            ((DateTime)table.Rows[j][columnInd]).Day == metadata.InterpolationValues[i].Day)
                {
                    reportValueFuture = false;
                }

                if (reportValueFuture)
                {
                    // Inserting new row

                    var newRow = table.NewRow();
                    newRow[columnInd] = metadata.InterpolationValues[i];

                    foreach (var field in numericFields)
                    {
                        if (field != columnInd)
                        {
                            newRow[field] = 0;
                        }
                    }

                    table.Rows.InsertAt(newRow, j);
                }

                // correct move

                while (j < table.Rows.Count &&
                       ((metadata.IntervalType == DateIntervalType.Month &&
                            ((DateTime)table.Rows[j][columnInd]).Year == metadata.InterpolationValues[i].Year &&
                            ((DateTime)table.Rows[j][columnInd]).Month == metadata.InterpolationValues[i].Month) ||
                        (metadata.IntervalType == DateIntervalType.Day &&
                            ((DateTime)table.Rows[j][columnInd]).Year == metadata.InterpolationValues[i].Year &&
                            ((DateTime)table.Rows[j][columnInd]).Month == metadata.InterpolationValues[i].Month &&
                            ((DateTime)table.Rows[j][columnInd]).Day == metadata.InterpolationValues[i].Day)))
                {
                    j++;
                }
            }

        }

        #endregion

        #region External mediator function

        /// <summary>
        /// Modifies table in place and returns true only when a field was interpolated. Column
        /// indexes are taken to be the same as the field indexes in reportFields. Tables with fewer
        /// than two rows are left untouched.
        /// </summary>
        internal static bool PerformDataInterpolation(FieldCollection reportFields, DataTable table)
        {
            if (AdHocSettings.MaxVersion < 8)
            {
                return false;
            }

            if (table.Rows.Count < 2)
            {
                return false;
            }

            bool fieldFound = false;

            // InterpolationNeeded can throw for a misconfigured field, which stops the pass before
            // any later field is examined.
            for (var fieldInd = 0; fieldInd < reportFields.Count; fieldInd++)
            {
                if (InterpolationNeeded(reportFields[fieldInd]))
                {
                    // A second flagged field throws even though the first field's rows have
                    // already been inserted into the table.
                    if (fieldFound)
                    {
                        throw new Exception("Interpolation is impossibe for several fields simultaneously.");
                    }

                    var opt = PrepareInterpolationMetadata(reportFields[fieldInd], fieldInd, table);
                    if (opt == null)
                    {
                        throw new Exception(string.Concat("Interpolation by field ", reportFields[fieldInd].SqlName, " failed."));
                    }

                    // The numeric column list is computed once per flagged field and shared by the
                    // merge.
                    var numericFields = EnumerateNumericFields(reportFields);

                    // The runtime type of the metadata selects the matching pair of overloads;
                    // each pair must be called in this order, because the merge reads the list the
                    // prepare step fills.
                    if (opt is NumericInterpolationMetadata)
                    {
                        PrepareInterpolationValues((NumericInterpolationMetadata)opt);
                        InterpolateData((NumericInterpolationMetadata)opt, table, fieldInd, numericFields);
                    }
                    else if (opt is PartOfYearInterpolationMetadata)
                    {
                        PrepareInterpolationValues((PartOfYearInterpolationMetadata)opt);
                        InterpolateData((PartOfYearInterpolationMetadata)opt, table, fieldInd, numericFields);
                    }
                    else if (opt is DatetimeInterpolationMetadata)
                    {
                        PrepareInterpolationValues((DatetimeInterpolationMetadata)opt);
                        InterpolateData((DatetimeInterpolationMetadata)opt, table, fieldInd, numericFields);
                    }

                    fieldFound = true;
                }
            }

            return fieldFound;
        }

        #endregion
    }

    #region Internal interpolation metadata classes

    /// <summary>
    /// Step unit for DatetimeInterpolationMetadata; both PrepareInterpolationValues and
    /// InterpolateData handle only these two values.
    /// </summary>
    internal enum DateIntervalType
    {
        Month = 1,
        Day = 2
    }

    /// <summary>
    /// Empty base type that lets PrepareInterpolationMetadata return any of the three kinds for
    /// type-based dispatch.
    /// </summary>
    internal class InterpolationMetadata
    {
    }

    /// <summary>
    /// DateTime range walked in Month or Day steps; a negative Interval walks backward.
    /// </summary>
    internal class DatetimeInterpolationMetadata : InterpolationMetadata
    {
        internal DateIntervalType IntervalType;
        internal int Interval;
        internal DateTime StartValue;
        internal DateTime FinishValue;
        /// <summary>
        /// Filled by PrepareInterpolationValues and cleared before each fill.
        /// </summary>
        internal List<DateTime> InterpolationValues = new List<DateTime>();

        internal DatetimeInterpolationMetadata(DateIntervalType intervalType, int interval, DateTime startValue, DateTime finishValue)
        {
            this.IntervalType = intervalType;
            this.Interval = interval;
            this.StartValue = startValue;
            this.FinishValue = finishValue;
        }
    }

    /// <summary>
    /// Integer key range. Interval is +1 or -1 as set up by PrepareInterpolationMetadata.
    /// </summary>
    internal class NumericInterpolationMetadata : InterpolationMetadata
    {
        internal int Interval;
        internal int StartValue;
        internal int FinishValue;
        internal List<int> InterpolationValues = new List<int>();

        internal NumericInterpolationMetadata(int interval, int startValue, int finishValue)
        {
            this.Interval = interval;
            this.StartValue = startValue;
            this.FinishValue = finishValue;
        }
    }

    /// <summary>
    /// A year plus a numbered part (quarter or week) that steps across year boundaries and renders
    /// back to the table's text format.
    /// </summary>
    internal class PartOfYear
    {
        internal int Year;
        internal int Part;

        readonly int _maxPartNum;
        readonly bool _leadingZero;
        readonly char _delimiter;

        /// <summary>
        /// Wraps past the largest part into part 1 of the next year, e.g. quarter 2020-4 becomes
        /// 2021-1.
        /// </summary>
        internal PartOfYear Forward
        {
            get
            {
                var newPart = this.Part + 1;
                var newYear = this.Year;

                if (newPart > _maxPartNum)
                {
                    newPart = 1;
                    ++newYear;
                }
                var forwardPartOfYear = new PartOfYear(newYear, newPart, _leadingZero, _maxPartNum, _delimiter);
                return forwardPartOfYear;
            }

        }

        /// <summary>
        /// Wraps below part 1 to the largest part of the previous year; for weeks this is always
        /// 53, e.g. 2021:01 becomes 2020:53.
        /// </summary>
        internal PartOfYear Backward
        {
            get
            {
                var newPart = this.Part - 1;
                var newYear = this.Year;

                if (newPart < 1)
                {
                    newPart = _maxPartNum;
                    --newYear;
                }
                var backwardPartOfYear = new PartOfYear(newYear, newPart, _leadingZero, _maxPartNum, _delimiter);
                return backwardPartOfYear;
            }

        }

        /// <summary>
        /// Builds year, delimiter and part, padding parts below 10 with one zero when leading zeros
        /// are on, e.g. "2020:05".
        /// </summary>
        internal string Text
        {
            get
            {
                var ptext = Year.ToString() + _delimiter;
                if (Part < 10 && _leadingZero)
                {
                    ptext += "0";
                }

                ptext += Part;
                return ptext;
            }
        }

        /// <summary>
        /// Equality on year and part only; the format settings are not compared.
        /// </summary>
        internal bool Match(PartOfYear partOfYear)
        {
            if (partOfYear.Year == this.Year && partOfYear.Part == this.Part)
            {
                return true;
            }
            return false;
        }

        #region Constructors

        internal PartOfYear(int year, int part, bool leadingZero, int maxPartNum, char delimiter)
        {
            _maxPartNum = maxPartNum;
            _leadingZero = leadingZero;
            _delimiter = delimiter;
            this.Year = year;
            this.Part = part;
        }

        /// <summary>
        /// Splits on the delimiter and converts the first two pieces to integers, so "2020:05"
        /// gives year 2020 and part 5.
        /// </summary>
        internal PartOfYear(string value, bool leadingZero, int maxPartNum, char delimiter)
        {
            _maxPartNum = maxPartNum;
            _leadingZero = leadingZero;
            _delimiter = delimiter;
            var parts = value.Split(_delimiter);
            this.Year = Convert.ToInt32(parts[0]);
            Part = Convert.ToInt32(parts[1]);
        }

        #endregion
    }

    internal class PartOfYearInterpolationMetadata : InterpolationMetadata
    {
        /// <summary>
        /// When false, values are generated with Backward, which the descending sort order
        /// requires.
        /// </summary>
        internal bool InterpolateForward;
        internal PartOfYear StartValue;
        internal PartOfYear FinishValue;
        internal List<string> InterpolationValues = new List<string>();

        internal PartOfYearInterpolationMetadata(bool interpolateForward, PartOfYear startValue, PartOfYear finishValue)
        {
            this.InterpolateForward = interpolateForward;
            this.StartValue = startValue;
            this.FinishValue = finishValue;
        }
    }

    #endregion
}
