namespace Teltera.AdHoc.Webservices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Newtonsoft.Json;
    using Teltera.AdHoc.Toolkits;

    internal class DashboardJsonConverter : ReportSetJsonConverterBase
    {
        private readonly bool _updateFromSource;
        private readonly string _reportPartName;
        private bool _needToSaveDashboard;

        internal bool IsReSaveRequired { get { return _needToSaveDashboard; } }

        internal DashboardJsonConverter(bool updateFromSource, string reportPartName = null) {
            this._updateFromSource = updateFromSource;
            this._reportPartName = reportPartName;
            this._needToSaveDashboard = false;
        }

        internal override JsonObject ReportSetToJson(ReportSet reportSet) {
            var dashboardData = new JsonObject {
                {"reportName", reportSet.ReportName},
                {"reportCategory", reportSet.ReportCategory},
                {"sourceReportFullName", reportSet.ReportFullName},
                {"tiles", this.TilesToJson(reportSet)},
                {"schedule", this.ScheduleToJson(reportSet)},
                {"share", this.ShareToJson(reportSet)},
                {"filters", this.FiltersToJson(reportSet)}
            };
            var effectiveRights = reportSet.GetMaxRights();
            if (effectiveRights == "None" && reportSet.ReportVisibility.Count == 0) {
                effectiveRights = "Full Access";
            }
            dashboardData["effectiveRights"] = effectiveRights;
            dashboardData["usesHiddenColumns"] = reportSet.UsesHiddenColumns;
            dashboardData["reportsWithHiddenColumns"] = reportSet.ReportsWithHiddenColumns.ToArray();
            return dashboardData;
        }

        internal override void JsonToReportSet(JsonObject reportData, ReportSet reportSet) {
            this._needToSaveDashboard = false;
            reportSet.SetDefaultValues();
            reportSet.ReportSetType = ReportSetType.DashboardDesigner;
            reportSet.ReportDesigner = "DashboardDesigner";
            reportSet.ReportName = reportData.GetString("reportName");
            reportSet.ReportCategory = reportData.GetString("reportCategory");
            this.JsonToSchedule(reportSet, reportData.GetJson("schedule"));
            this.JsonToShare(reportSet, reportData.GetJsonArray("share"));
            ReportSet sourceReportSet = null;
            var sourceReportSetFullName = reportData.GetString("sourceReportFullName");
            if (!string.IsNullOrEmpty(sourceReportSetFullName)) {
                sourceReportSet = AdHocSettings.AdHocConfig.LoadFilteredReportSet(sourceReportSetFullName);
            }

            this.JsonToTiles(reportSet, sourceReportSet, reportData.GetJsonArray("tiles"));
            this.JsonToFilters(reportSet, reportData.GetJson("filters"));
        }

        internal FiltersData FiltersToJson(ReportSet reportSet) {
            var commonFilters = FiltersToolkit.GetDashboardCommonFilters(reportSet);
            var filtersData = new FiltersData();
            filtersData.Initialize(commonFilters, reportSet);
            return filtersData;
        }

        private void JsonToFilters(ReportSet reportSet, JsonObject filters) {
            if (filters == null) {
                return;
            }
            var deserializedFilters = WebServiceRequestProcessor.DeserializeFilters(filters.Get("Filters"));
            if (reportSet.IsLocked) {
                // unlock filters if ReportSet is locked
                foreach (var filter in deserializedFilters) {
                    filter.Removed = false;
                }
            }
            foreach (var report in reportSet.Reports.All) {
                foreach (var deserializedFilter in deserializedFilters.Where(df => !df.IsSubreportFilter)) {
                    foreach (var filter in report.Filters) {
                        var currentFilter = new Filter(deserializedFilter.Column) { Parameter = true, AliasTable = deserializedFilter.AliasTable };
                        WebServiceRequestProcessor.TryFillFilterProperties(currentFilter, deserializedFilter, false, true);
                        if (filter.Uid == deserializedFilter.Uid || FiltersToolkit.FiltersMatch(filter, currentFilter)) {
                            filter.DefinedExplicitly = true;
                            WebServiceRequestProcessor.TryFillFilterProperties(filter, deserializedFilter, false, true);
                        }
                    }
                }
            }

            reportSet._subreportsFilters = new List<SubreportFiltersCollection>();
            var commonSubreportFilters = FiltersToolkit.GetDashboardSubreportCommonFilters(reportSet);
            foreach (var subreportFilters in commonSubreportFilters) {
                var currentSubreport = subreportFilters.SubreportFullName;
                var dashboardSubreportFilters = deserializedFilters.Where(df => df.IsSubreportFilter && df.SubreportName == currentSubreport).ToList();
                var resultSubreportsNewFilters = WebServiceRequestProcessor.GetSubreportsNewFilters(reportSet, dashboardSubreportFilters).Where(sfc => sfc.SubreportFullName == currentSubreport);
                reportSet._subreportsFilters.AddRange(resultSubreportsNewFilters);
            }
        }

        private List<JsonObject> TilesToJson(ReportSet reportSet) {
            var checkUserPermission = AdHocSettings.CheckUserPermission;
            var userName = AdHocSettings.CurrentUserName;
            var isAdmin = AdHocSettings.CurrentUserIsAdmin;
            var userRoles = AdHocSettings.CurrentUserRoles;
            var tilesJson = new List<JsonObject>();

            var minYPosition = int.MaxValue;
            var yPositionToTileCount = new Dictionary<int, int>();     // number of tiles by Y position
            foreach (string reportKey in reportSet.Reports) {
                var report = reportSet.Reports[reportKey];
                if (!IsDashboardTileReport(report)) {
                    continue;
                }
                var position = report.Position.Y;
                if (yPositionToTileCount.ContainsKey(position)) {
                    yPositionToTileCount[position]++;
                }
                else {
                    yPositionToTileCount[position] = 1;
                }
                if (minYPosition > position) {
                    minYPosition = position;
                }
            }

            var tilesToReplace = new Dictionary<string, Report>();
            for (int i = reportSet.Reports.Count - 1; i >= 0; i--) {
                var report = reportSet.Reports[i];
                var reportFullName = report.Name;
                if (!IsDashboardTileReport(report)) {
                    continue;
                }

                var parsedPartName = StringToolkit.ParseReportName(reportFullName);
                var tileData = new DashboardCellData();
                var sourceReportSet = ReportingToolkit.FindSourceReportSet(reportFullName);

                // loading permissions of source report
                bool canBeLoaded = false;
                Report targetReport = null;
                string targetReportPartName = null;
                string targetReportFullName = null;
                var maxRights = "None";

                if (sourceReportSet != null && !sourceReportSet.IsDashBoard && sourceReportSet.Reports.Any(rName => rName == parsedPartName.PartName)) {
                    targetReportPartName = parsedPartName.PartName;
                    targetReport = sourceReportSet.Reports[parsedPartName.PartName];
                    targetReportFullName = sourceReportSet.ReportFullName;
                    canBeLoaded = sourceReportSet.CanBeLoadedInternal(checkUserPermission, userName, isAdmin, userRoles);
                    maxRights = sourceReportSet.GetMaxRights();
                }

                var isSourceReportDeleted = targetReport == null;
                tileData.IsSourceReportDeleted = (targetReport == null);
                if (!tileData.IsSourceReportDeleted
                    && (sourceReportSet.DateModified > reportSet.DateModified || this._updateFromSource)) {
                    var di = new DashboardItem("", targetReportFullName, targetReportPartName, targetReport.Top, true);
                    var origin = AdHocSettings.AdHocConfig.LoadReport(di, 1, false);
                    if (origin != null) {// keep existing tile if unable to load report
                        origin.Position = report.Position;
                        tilesToReplace.Add(reportFullName, origin);
                    }
                }

                var tileJson = new JsonObject();
                tileJson["isSourceReportDeleted"] = isSourceReportDeleted;
                var x = report.Position.X;
                var y = report.Position.Y;
                var numCells = 12 / yPositionToTileCount[y];
                if (report.Position.Width == 0 || report.Position.Height == 0) {
                    tileJson["x"] = x * numCells;
                    tileJson["y"] = (y - minYPosition) * 4;
                    tileJson["width"] = numCells;
                    tileJson["height"] = 3;
                } else {
                    tileJson["x"] = x;
                    tileJson["y"] = y;
                    tileJson["width"] = report.Position.Width;
                    tileJson["height"] = report.Position.Height;
                }
                var reportForTileInfo = _updateFromSource && targetReport != null ? targetReport : report;
                tileJson["reportTitle"] = reportForTileInfo.ProcessedTitle;
                tileJson["designerType"] = isSourceReportDeleted ? DesignerType.ReportDesigner.ToString() : sourceReportSet.ReportSetDesigner.ToString();
                tileJson["reportDescription"] = reportForTileInfo.Description;
                tileJson["reportFullName"] = reportFullName;
                tileJson["reportSetName"] = parsedPartName.ReportSetName;
                tileJson["reportPartName"] = parsedPartName.PartName;
                tileJson["reportType"] = report.ReportType;
                tileJson["canBeLoaded"] = canBeLoaded;
                tileJson["maxRights"] = maxRights;
                var topRecords = _updateFromSource && !isSourceReportDeleted
                    ? (targetReport.IsChart && targetReport.ChartTypeName == "Visualization" ? sourceReportSet.Detail.Top : targetReport.Top)
                    : reportForTileInfo.Top;
                tileJson["recordsCount"] = topRecords >= -1 ? topRecords : 100;
                tilesJson.Add(tileJson);
            }

            foreach (var tileFullName in tilesToReplace.Keys) {
                reportSet.Reports.Remove(tileFullName);
                reportSet.Reports.Add(tileFullName, tilesToReplace[tileFullName]);
            }

            return tilesJson;
        }

        private void JsonToTiles(ReportSet reportSet, ReportSet sourceDashboardReportSet, JsonObject[] tiles) {
            reportSet.Reports.Clear();
            if (tiles.Length == 0) {
                return;
            }

            var checkUserPermission = AdHocSettings.CheckUserPermission;
            var userName = AdHocSettings.CurrentUserName;
            var isAdmin = AdHocSettings.CurrentUserIsAdmin;
            var userRoles = AdHocSettings.CurrentUserRoles;
            var needToSaveDashboard = false;
            foreach (var tileObject in tiles) {
                var reportFullName = tileObject.GetString("reportFullName");
                if (this._reportPartName != null && this._reportPartName != reportFullName) {
                    continue;
                }
                Report tile = null;
                var tileParsedPartName = StringToolkit.ParseReportName(reportFullName);
                var sourceReportSet = ReportingToolkit.FindSourceReportSet(reportFullName);
                var isSourceReportExists = sourceReportSet != null;
                var sourceToUse = (sourceDashboardReportSet == null || !sourceDashboardReportSet.Reports.Contains(reportFullName) || this._updateFromSource) && isSourceReportExists
                    ? TileStrategy.SourceReportTile : TileStrategy.DashboardTile;

                if (sourceToUse == TileStrategy.SourceReportTile) // We must use source report report
                {
                    Report sourceReport = null;
                    string sourceReportFullName = null;
                    string sourceReportPartName = null;

                    if (sourceReportSet != null && !sourceReportSet.IsDashBoard && sourceReportSet.CanBeLoadedInternal(checkUserPermission, userName, isAdmin, userRoles)) {
                        sourceReport = sourceReportSet.Reports.All.FirstOrDefault(report => report.Name == tileParsedPartName.PartName);
                        sourceReportFullName = sourceReportSet.ReportFullName;
                        sourceReportPartName = tileParsedPartName.PartName;
                    }

                    if (sourceReport == null) {
                        // Exact same report may not exist in DashboardReport if Presentation is Dashboard
                        sourceToUse = TileStrategy.DashboardTile;
                    }
                    else {
                        var sourceItem = new DashboardItem("", sourceReportFullName, sourceReportPartName, sourceReport.Top, true);
                        tile = AdHocSettings.AdHocConfig.LoadReport(sourceItem, 1, false);
                        if (sourceDashboardReportSet != null && sourceReportSet.DateModified > sourceDashboardReportSet.DateModified) {
                            // Report new set of parameters to replace in the Dashboard file.
                            needToSaveDashboard = true;
                        }
                    }
                }

                if (sourceToUse == TileStrategy.DashboardTile && sourceDashboardReportSet != null && sourceDashboardReportSet.Reports.Contains(reportFullName)) {
                    var sourceReport = sourceDashboardReportSet.Reports[reportFullName];
                    var sourceItem = new DashboardItem("", sourceDashboardReportSet.ReportFullName, reportFullName, sourceReport.Top, true);
                    tile = AdHocSettings.AdHocConfig.LoadReport(sourceItem, 1, false);
                }

                if (tile == null) {
                    throw new Exception(string.Format("Failed to load report '{0}'", reportFullName));
                }
                tile.Position = new Position { X = tileObject.GetInt("x"), Y = tileObject.GetInt("y"), Width = tileObject.GetInt("width"), Height = tileObject.GetInt("height") };
                tile.Top = tileObject.GetInt("recordsCount");
                tile.Title = tileObject.GetString("reportTitle");
                tile.Description = tileObject.GetString("reportDescription");
                reportSet.Reports.Add(reportFullName, tile);

                // Add back link to report set
                tile.ParentReportSet = reportSet;
            }

            if (sourceDashboardReportSet != null && needToSaveDashboard) {
                this._needToSaveDashboard = true;
            }
        }

        private static bool IsDashboardTileReport(Report report) {
            var reportNamesToIgnore = new[] { "Detail", "Summary", "Chart", "Maps" };
            var parsedName = StringToolkit.ParseReportName(report.Name);
            var needIgnoreEmptyTiles = 
                report.Fields.Count <= 0
                && (!report.IsVisualization || string.IsNullOrEmpty(report.VisualizationReportSet) || string.IsNullOrEmpty(report.VisualizationResource));

            return !parsedName.IsIncorrect
                   && report.Position != null
                   && !reportNamesToIgnore.Contains(report.Name)
                   && !needIgnoreEmptyTiles;
        }

        private enum TileStrategy
        {
            DashboardTile,
            SourceReportTile,
            NoTile
        }
    }
}
