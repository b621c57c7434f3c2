/*
 * Copies Oracle query results into tables of plain .NET types, and fills data sets on a worker
 * thread under a timeout. ConvertDataSet rebuilds each table through ConvertTable, which makes
 * columns with ConvertColumn and then copies cells, unwrapping Oracle numbers, spans, dates and
 * LOBs. A per-table set of column indexes that must hold doubles is shared across retries, and
 * ConvertTable returns null to ask for a rebuild after adding to it. AsyncDataSetFiller runs the
 * driver's fill on a thread and pumps the Windows message queue while it waits. On timeout it
 * cancels the command, closes its connection and aborts the thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Teltera.AdHoc.Database
{
    internal static class DataSetTypesConverter
    {
        internal static DataSet ConvertDataSet(DataSet sourceDs)
        {
            DataSet ds = new DataSet();
            foreach (DataTable tbl in sourceDs.Tables)
            {
                // Indexes of columns to type as double; the set lives across the retries below, so
                // each rebuild keeps the columns that earlier passes found.
                HashSet<int> doubleColumns = new HashSet<int>();
                DataTable convertedTable = null;
                // A null result means a column was just added to doubleColumns and the table must
                // be rebuilt from scratch; the loop ends when a pass completes or an exception
                // escapes.
                while (convertedTable == null)
                {
                    convertedTable = ConvertTable(tbl, doubleColumns);
                }
                ds.Tables.Add(convertedTable);
            }
            return ds;
        }

        private static DataColumn ConvertColumn(DataColumn sourceCol, int colInd, HashSet<int> columnsMustBeDouble)
        {
            string sourceColName = sourceCol.ColumnName;
            Type colType;
            // The type is looked up from the column's data type; if that lookup throws, the
            // column's default value is tried instead.
            try
            {
                colType = OracleCustomProvider.GetMetaTypeForObject(sourceCol.DataType).BaseType;
            }
            catch
            {
                colType = OracleCustomProvider.GetMetaTypeForObject(sourceCol.DefaultValue).BaseType;
            }
            // A column marked by an earlier failed pass overrides the looked-up type.
            if (columnsMustBeDouble.Contains(colInd))
            {
                colType = typeof(double);
            }
            // A character LOB's value is text, so its column holds strings rather than bytes.
            if (sourceCol.DataType == typeof(OracleLob) && sourceCol.Table.Rows.Cast<DataRow>().Select(r => r[sourceCol] as OracleLob)
                    .Any(lob => lob != null && !lob.IsNull && (lob.LobType == OracleType.Clob || lob.LobType == OracleType.NClob)))
            {
                colType = typeof(string);
            }
            DataColumn ret = new DataColumn(sourceColName, colType);
            return ret;
        }

        private static DataTable ConvertTable(DataTable sourceTbl, HashSet<int> columnsMustBeDouble)
        {
            DataTable retTable = new DataTable();
            // Columns keep their source order, so index j addresses the same column in both
            // tables.
            for (int i = 0; i < sourceTbl.Columns.Count; i++)
            {
                retTable.Columns.Add(ConvertColumn(sourceTbl.Columns[i], i, columnsMustBeDouble));
            }
            for (int i = 0; i < sourceTbl.Rows.Count; i++)
            {
                // Cells skipped below stay at the new row's default, which is DBNull because no
                // column here sets a default value.
                DataRow row = retTable.NewRow();
                for (int j = 0; j < sourceTbl.Columns.Count; j++)
                {
                    object cell = sourceTbl.Rows[i][j];
                    if (cell == null) continue;
                    if (Convert.IsDBNull(cell)) continue;
                    if (cell is INullable && ((INullable)cell).IsNull) continue;// the first Convert.IsDBNull(cell) should prevent INullable.IsNull call fail

                    if (sourceTbl.Columns[j].DataType == typeof(OracleNumber))
                    {
                        OracleNumber val = (OracleNumber)(sourceTbl.Rows[i][j]);
                        // The target column type decides the conversion: double when forced,
                        // decimal when looked up as such, otherwise the raw OracleNumber is
                        // copied.
                        if (retTable.Columns[j].DataType == typeof(Double))
                        {
                            row[j] = (Double)val;
                        }
                        else if (retTable.Columns[j].DataType == typeof(Decimal))
                        {
                            // A value can fail as Decimal yet succeed as Double, for example 1E+30
                            // exceeds Decimal's maximum of about 7.9E28; storing that double into
                            // this Decimal column can still fail, and only then is the column
                            // marked.
                            bool success;
                            try
                            {
                                row[j] = (Decimal)val;
                                success = true;
                            }
                            catch
                            {
                                success = false;
                            }
                            if (success) continue;
                            success = false;
                            try
                            {
                                row[j] = (Double)val;
                                success = true;
                            }
                            catch
                            {
                                success = false;
                            }
                            if (success) continue;
                            // Marking the column and returning null makes ConvertDataSet rebuild
                            // the whole table with column j typed double.
                            if (!columnsMustBeDouble.Contains(j))
                            {
                                columnsMustBeDouble.Add(j);
                                return null;
                            }
                            else
                            {
                                throw new Exception("Data type conversion failed.");
                            }
                        }
                        else
                        {
                            row[j] = sourceTbl.Rows[i][j];
                        }
                    }
                    else if (sourceTbl.Columns[j].DataType == typeof(OracleTimeSpan))
                    {
                        // Day-to-second intervals unwrap to TimeSpan; the branches below unwrap
                        // month spans to their month count and Oracle dates to DateTime.
                        row[j] = (TimeSpan)((OracleTimeSpan)sourceTbl.Rows[i][j]);
                    }
                    else if (sourceTbl.Columns[j].DataType == typeof(OracleMonthSpan))
                    {
                        row[j] = (Int32)((OracleMonthSpan)sourceTbl.Rows[i][j]);
                    }
                    else if (sourceTbl.Columns[j].DataType == typeof(OracleDateTime))
                    {
                        row[j] = (DateTime)((OracleDateTime)sourceTbl.Rows[i][j]);
                    }
                    else if (sourceTbl.Columns[j].DataType == typeof(OracleLob))
                    {
                        object blob;
                        // Reading Value can throw; a failed or null read leaves the cell at DBNull
                        // rather than stopping the copy.
                        try
                        {
                            blob = ((OracleLob)sourceTbl.Rows[i][j]).Value;
                        }
                        catch
                        {
                            blob = null;
                        }
                        if (blob == null) continue;
                        row[j] = blob;
                    }
                    else
                    {
                        // Any other type is copied as it is.
                        row[j] = sourceTbl.Rows[i][j];
                    }
                }
                retTable.Rows.Add(row);
            }
            return retTable;
        }   
    }

    /// <summary>
    /// Shared between the calling thread and the worker: the caller sets Driver, DataSet and
    /// Command, and the worker writes NaturalException and FinishedSuccessfully.
    /// </summary>
    internal class FillDataSetTask
    {
        internal Driver Driver { get; set; }
        internal DataSet DataSet { get; set; }
        internal IDbCommand Command { get; set; }
        internal Exception NaturalException { get; set; }
        /// <summary>
        /// Set once the fill returns, whether it succeeded or threw; the caller reads it to tell
        /// completion from timeout.
        /// </summary>
        internal bool FinishedSuccessfully { get; set; }
    }

    internal static class AsyncDataSetFiller
    {
        /// <summary>
        /// Worker entry point; any exception from the fill is stored on the task instead of
        /// escaping the thread.
        /// </summary>
        private static void ThreadProc(object taskObj)
        {
            var task = (FillDataSetTask)taskObj;
            try
            {
                task.Driver.FillDataSet(task.DataSet, task.Command);
            }
            catch (Exception ex)
            {
                task.NaturalException = ex;
            }
            task.FinishedSuccessfully = true;
        }
        
        /// <summary>
        /// Returns false on timeout with naturalException null; returns true when the worker
        /// finished, passing along any exception the fill threw. The ref parameters are only read.
        /// </summary>
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, ControlThread = true)]
        internal static bool FillDataSet(ref Driver driver, ref DataSet ds, ref IDbCommand command, int timeoutSeconds, out Exception naturalException)
        {
            FillDataSetTask task = new FillDataSetTask
            {
                Driver = driver,
                Command = command,
                DataSet = ds
            };
            Thread t = new Thread(ThreadProc);
            // Holds the deadline rather than the start: now plus timeoutSeconds, so a 30 second
            // timeout waits until 30 seconds after this call.
            DateTime startTime = DateTime.Now.AddSeconds(timeoutSeconds);
            t.Start(task);
            while (t.IsAlive && DateTime.Now < startTime)
            {
                // Pumping messages keeps the UI responsive while waiting, and lets other event
                // handlers run before this method returns.
                System.Windows.Forms.Application.DoEvents();
            }
            // The flag is still false only when the deadline passed before the worker completed.
            if (!task.FinishedSuccessfully)
            {
                // Each cleanup step swallows its own errors so the later ones still run; cancel
                // and close come before Abort, which ends the worker.
                try
                {
                    command.Cancel();
                }
                catch { }
                try
                {
                    command.Connection.Close();
                }
                catch { }
                try
                {
                    t.Abort();
                }
                catch { }
                naturalException = null;
                return false;
            }
            else
            {
                naturalException = task.NaturalException;
                return true;
            }
        }
    }
}
