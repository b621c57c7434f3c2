/*
 * Turns a ReportSet into an in-memory RDL report tree that has one data source, a data set per
 * report with fields, and a body laid out from top to bottom. Convert builds the pieces in a fixed
 * order: data sets first, then the title and description textboxes, then each chart as an embedded
 * PNG image, then a table for each non-chart report. A running offset in inches decides where each
 * item goes, while the small helpers make names and inch strings. Data set and field names come
 * from hash codes, and the tables use the same helpers, so each reference matches its definition.
 */
using System;
using Teltera.Controls;

namespace Teltera.AdHoc
{
    public class RdlConverter
    {
        /// <summary>
        /// Named from the report object's hash code; the table for that report calls this again on
        /// the same object, so its DataSetName matches the data set created earlier.
        /// </summary>
        private static string GetDataSetName(Report report)
        {
            return "DS" + Math.Abs(report.GetHashCode()).ToString();
        }

        private static string GetFieldName(Field field)
        {
            // Depends only on ColumnName, so a data set field and the textbox expression that
            // reads it get the same name; two fields with the same ColumnName also share it.
            return "FLD" + Math.Abs(field.ColumnName.GetHashCode()).ToString();
        }
        
        private static string GetTextboxName(Field field)
        {
            // Uses a new Guid on each call, so every textbox gets a fresh name and the field
            // argument has no effect on it.
            return "TB" + Math.Abs(Guid.NewGuid().GetHashCode()).ToString();
        }

        private static string GetFieldReference(Field field)
        {
            // Builds an RDL expression such as =Fields!FLD12345.Value that points at the data set
            // field named by GetFieldName.
            return String.Format("=Fields!{0}.Value", GetFieldName(field));

        }

        private static string GetCellValue(Field field)
        {
            return GetFieldName(field);
        }

        private static string Inches(double value)
        {
            // ToString follows the current culture, so a decimal comma is turned into a dot: 2.5
            // becomes "2,5in" under a comma culture and is rewritten to "2.5in".
            return (value.ToString() + "in").Replace(',', '.');
        }

        internal Rdl.Report Convert(ReportSet reportSet)
        {
            // The report width is fixed at 6in and every data set uses the single data source
            // created here.
            Rdl.Report report = new Rdl.Report();
            report.WidthCollection.Add("6in");
            
            Rdl.DataSourcesType dataSources = new Rdl.DataSourcesType();
            report.DataSourcesCollection.Add(dataSources);
            Rdl.DataSourceType singleDataSource = new Rdl.DataSourceType();
            dataSources.Add(singleDataSource);
            singleDataSource.Name = "AdHocDataSource";
            Rdl.ConnectionPropertiesType connectionProperties = new Rdl.ConnectionPropertiesType();
            singleDataSource.ConnectionPropertiesCollection.Add(connectionProperties);
            // The connection string comes from the current AdHocContext driver.
            connectionProperties.ConnectStringCollection.Add(AdHocContext.Driver.ConnectionString);
            connectionProperties.DataProviderCollection.Add("SQL");

            Rdl.DataSetsType dataSets = new Rdl.DataSetsType();
            report.DataSetsCollection.Add(dataSets);

            #region Create DataSet for each report
            foreach (Report r in reportSet.Reports.All)
            {
                // Reports without fields get no data set; the table loop below skips them with the
                // same test, so no table names a data set that was never added.
                if (r.Fields.Count > 0)
                {
                    Rdl.DataSetType dataSet = new Rdl.DataSetType();
                    dataSets.Add(dataSet);
                    dataSet.Name = GetDataSetName(r);

                    Rdl.QueryType query = new Rdl.QueryType();
                    dataSet.QueryCollection.Add(query);
                    // The report's own SQL is the query text; each field's DataField is its
                    // Description, which is the column name looked up in that query's result.
                    query.CommandTextCollection.Add(r.SQL);
                    query.DataSourceNameCollection.Add(singleDataSource.Name);

                    Rdl.FieldsType fields = new Rdl.FieldsType();
                    dataSet.FieldsCollection.Add(fields);

                    #region Add fields
                    foreach (Field f in r.Fields)
                    {
                        Rdl.FieldType field = new Rdl.FieldType();
                        fields.Add(field);

                        field.Name = GetFieldName(f);
                        field.DataFieldCollection.Add(f.Description);
                    }
                    #endregion
                }
            }
            #endregion

            // Running vertical offset in inches for the next item placed in the body.
            double currentTop = 0;


            Rdl.BodyType body = new Rdl.BodyType();
            report.BodyCollection.Add(body);
            body.HeightCollection.Add("5in");
            Rdl.ReportItemsType reportItems = new Rdl.ReportItemsType();
            body.ReportItemsCollection.Add(reportItems);

            #region Add Title
            // Only a non-empty title is shown, while its text comes from ProcessedTitle; no Top is
            // set for it, and 0.5in is reserved below it.
            if (reportSet.Title != "" && reportSet.Title != null)
            {
                Rdl.TextboxType titleTextbox = new Rdl.TextboxType(); 
                reportItems.TextboxCollection.Add(titleTextbox);
                titleTextbox.Name = "THEADER";
                titleTextbox.StyleCollection.Add(new Rdl.StyleType());
                titleTextbox.StyleCollection[0].PaddingBottomCollection.Add("2pt");
                titleTextbox.StyleCollection[0].PaddingTopCollection.Add("2pt");
                titleTextbox.StyleCollection[0].PaddingRightCollection.Add("2pt");
                titleTextbox.StyleCollection[0].PaddingLeftCollection.Add("2pt");
                titleTextbox.StyleCollection[0].FontSizeCollection.Add("24pt");
                titleTextbox.HeightCollection.Add("30pt");
                titleTextbox.WidthCollection.Add("4.5in");
                titleTextbox.ValueCollection.Add(reportSet.ProcessedTitle);
                titleTextbox.CanGrowCollection.Add(true);

                currentTop += .5;
            }
            #endregion

            #region Add Description
            // Added whenever Description is not null, even if it is empty, and placed at the
            // current offset.
            if (reportSet.Description != null)
            {
                Rdl.TextboxType descriptionTextbox = new Rdl.TextboxType(); 
                reportItems.TextboxCollection.Add(descriptionTextbox);
                descriptionTextbox.Name = "TDESCRIPTION";
                descriptionTextbox.StyleCollection.Add(new Rdl.StyleType());
                descriptionTextbox.StyleCollection[0].PaddingBottomCollection.Add("2pt");
                descriptionTextbox.StyleCollection[0].PaddingTopCollection.Add("2pt");
                descriptionTextbox.StyleCollection[0].PaddingRightCollection.Add("2pt");
                descriptionTextbox.StyleCollection[0].PaddingLeftCollection.Add("2pt");
                descriptionTextbox.StyleCollection[0].FontSizeCollection.Add("12pt");
                descriptionTextbox.HeightCollection.Add("30pt");
                descriptionTextbox.WidthCollection.Add("4.5in");
                descriptionTextbox.ValueCollection.Add(reportSet.ProcessedDescription);
                descriptionTextbox.TopCollection.Add((currentTop.ToString() + "in").Replace(',', '.'));
                descriptionTextbox.CanGrowCollection.Add(true);

                currentTop += .5;
            }
            #endregion

            #region Add Charts
            foreach (string reportKey in reportSet.Reports)
            {
                Report r = reportSet.Reports[reportKey];
                // Charts are walked by key because the key names both the embedded image and the
                // image item: key Sales gives image data named sales and an item named SALESIMG.
                if (r != null && r.IsChart)
                {
                    try
                    {
                        // The chart is rendered to bytes and embedded as base64 PNG text; each
                        // chart adds its own EmbeddedImages entry to the report.
                        ImageContentGenerator ig = Utility.GenerateChartBinary(r);
                        string imageData = System.Convert.ToBase64String(
                            ig.Content, Base64FormattingOptions.InsertLineBreaks);

                        Rdl.EmbeddedImagesType es = new Rdl.EmbeddedImagesType();
                        report.EmbeddedImagesCollection.Add(es);
                        Rdl.EmbeddedImageType e = new Rdl.EmbeddedImageType();
                        es.Add(e);
                        e.Name = reportKey.ToLowerInvariant();
                        e.MIMETypeCollection.Add("image/png");
                        e.ImageDataCollection.Add(imageData);

                        Rdl.ImageType i = new Rdl.ImageType();
                        i.TopCollection.Add(Inches(currentTop));
                        reportItems.ImageCollection.Add(i);
                        i.HeightCollection.Add(Inches(2.5));
                        // Height is fixed at 2.5in and the width keeps the chart's aspect ratio:
                        // an 800 by 400 chart gives 2.5 * 800 / 400 = 5in.
                        i.WidthCollection.Add(((2.5 * ig.Width / ig.Height).ToString() + "in").Replace(',', '.'));
                        i.ValueCollection.Add(reportKey.ToLowerInvariant());
                        i.Name = reportKey.ToUpperInvariant() + "IMG";
                        i.SourceCollection.Add(Rdl.Source.Embedded);

                        // Reserves 2.5in for the image plus a 0.5in gap. If any step above throws,
                        // the rest of that chart's steps are skipped without an error and this
                        // offset is not added.
                        currentTop += 3;
                    }

                    catch { }
                }
            }
            #endregion

            #region Add a table for each report
            foreach (Report r in reportSet.Reports.All)
            {
                // Charts were placed as images above, so only non-chart reports with fields become
                // tables.
                if (r.Fields.Count > 0 && !r.IsChart)
                {
                    Rdl.TableType t = new Rdl.TableType();
                    reportItems.TableCollection.Add(t);
                    t.Name = r.Name;
                    t.DataSetNameCollection.Add(GetDataSetName(r));
                    // Top adds 0.5in per Position.Y to the running offset, which itself grows
                    // 0.5in per table; left is 0.5in per Position.X and width is 1.5in per field.
                    // Example: offset 1in, Y 2, X 3 and four fields give top 2in, left 1.5in and
                    // width 6in.
                    t.TopCollection.Add(((currentTop + r.Position.Y * .5).ToString() + "in").Replace(',', '.'));
                    currentTop += .5;
                    t.LeftCollection.Add(((r.Position.X * .5).ToString() + "in").Replace(',', '.'));
                    t.HeightCollection.Add(".5in");
                    t.WidthCollection.Add(((r.Fields.Count * 1.5).ToString() + "in").Replace(',', '.'));

                    #region Details
                    // Details
                    Rdl.DetailsType details = new Rdl.DetailsType();
                    // A single .25in detail row repeats for each data row; its cells and the table
                    // columns are added in step, one of each per field.
                    t.DetailsCollection.Add(details);
                    
                    Rdl.TableRowsType detailRows = new Rdl.TableRowsType();
                    details.TableRowsCollection.Add(detailRows);
                    Rdl.TableRowType detailRow = new Rdl.TableRowType();
                    detailRow.HeightCollection.Add(".25in");
                    detailRows.Add(detailRow);
                    Rdl.TableCellsType detailCells = new Rdl.TableCellsType();
                    detailRow.TableCellsCollection.Add(detailCells);

                    // Details columns
                    Rdl.TableColumnsType columns = new Rdl.TableColumnsType();
                    t.TableColumnsCollection.Add(columns);

                    #region Add a cell for each field
                    foreach (Field f in r.Fields)
                    {
                        // Add a cell and style it
                        Rdl.TableCellType cell = new Rdl.TableCellType();
                        detailCells.Add(cell);

                        // Add a reportitem in it
                        Rdl.ReportItemsType cellItems = new Rdl.ReportItemsType();
                        cell.ReportItemsCollection.Add(cellItems);

                        // Add a textbox in it and style it
                        Rdl.TextboxType cellText = new Rdl.TextboxType();
                        cellText.Name = GetTextboxName(f);
                        cellItems.TextboxCollection.Add(cellText);
                        cellText.StyleCollection.Add(new Rdl.StyleType());

                        // Set background color of the cell to data item color
                        cellText.StyleCollection[0].ColorCollection.Add(r.Style.Colors.ItemForegroundColor.Color.Name);
                        cellText.StyleCollection[0].BackgroundColorCollection.Add(r.Style.Colors.ItemColor.Color.Name);

                        cellText.StyleCollection[0].BorderStyleCollection.Add(new Rdl.BorderColorStyleWidthType());
                        cellText.StyleCollection[0].BorderStyleCollection[0].DefaultCollection.Add("Solid");
                        cellText.StyleCollection[0].PaddingBottomCollection.Add("2pt");
                        cellText.StyleCollection[0].PaddingTopCollection.Add("2pt");
                        cellText.StyleCollection[0].PaddingRightCollection.Add("2pt");
                        cellText.StyleCollection[0].PaddingLeftCollection.Add("2pt");
                        cellText.CanGrowCollection.Add(true);
                        // The cell reads the data set field added for the same ColumnName, through
                        // its FLD-name expression.
                        cellText.ValueCollection.Add(GetFieldReference(f));

                        Rdl.TableColumnType column = new Rdl.TableColumnType();
                        columns.Add(column);
                        // Every column is 1.5in, matching the table width computed above.
                        column.WidthCollection.Add("1.5in");
                    }
                    #endregion
                    #endregion

                    #region Headers
                    // Headers
                    Rdl.HeaderType headers = new Rdl.HeaderType();
                    t.HeaderCollection.Add(headers);
                    {
                        Rdl.TableRowsType headerRows = new Rdl.TableRowsType();
                        headers.TableRowsCollection.Add(headerRows);
                        {
                            Rdl.TableRowType headerRow = new Rdl.TableRowType();
                            headerRow.HeightCollection.Add(".25in");
                            headerRows.Add(headerRow);
                            {
                                Rdl.TableCellsType headerCells = new Rdl.TableCellsType();
                                headerRow.TableCellsCollection.Add(headerCells);

                                #region Add a header cell for each field
                                // Header cells follow the same field order as the detail cells, so
                                // each header lines up with its value column.
                                foreach (Field f in r.Fields)
                                {
                                    // Add a cell and style it
                                    Rdl.TableCellType cell = new Rdl.TableCellType();
                                    headerCells.Add(cell);

                                    // Add a reportitem in it
                                    Rdl.ReportItemsType cellItems = new Rdl.ReportItemsType();
                                    cell.ReportItemsCollection.Add(cellItems);

                                    // Add a textbox in it and style it
                                    Rdl.TextboxType cellText = new Rdl.TextboxType();
                                    cellText.Name = GetTextboxName(f);
                                    cellItems.TextboxCollection.Add(cellText);
                                    cellText.StyleCollection.Add(new Rdl.StyleType());

                                    // Set style of header cells to header color
                                    cellText.StyleCollection[0].BackgroundColorCollection.Add(r.Style.Colors.HeaderColor.Color.Name);
                                    cellText.StyleCollection[0].ColorCollection.Add(r.Style.Colors.HeaderForegroundColor.Color.Name);

                                    cellText.StyleCollection[0].BorderStyleCollection.Add(new Rdl.BorderColorStyleWidthType());
                                    cellText.StyleCollection[0].BorderStyleCollection[0].DefaultCollection.Add("Solid");
                                    cellText.StyleCollection[0].FontWeightCollection.Add("700"); // Bold
                                    cellText.StyleCollection[0].PaddingBottomCollection.Add("2pt");
                                    cellText.StyleCollection[0].PaddingTopCollection.Add("2pt");
                                    cellText.StyleCollection[0].PaddingRightCollection.Add("2pt");
                                    cellText.StyleCollection[0].PaddingLeftCollection.Add("2pt");
                                    cellText.CanGrowCollection.Add(true);
                                    // The header shows the field Description, the same text used
                                    // as that field's DataField in the data set.
                                    cellText.ValueCollection.Add(f.Description);
                                }
                                #endregion
                            }
                        }
                    }
                    #endregion
                }
            }
            #endregion

            return report;        
        }
    }
}
