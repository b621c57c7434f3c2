/*
 * Copies localized texts, AdHocSettings values, the current driver, a database schema, the
 * configuration and the license into readonly fields at construction. It also carries
 * per-operation state that callers set: whether the work is a report listing, which report is
 * being loaded, and whether schema binding is skipped or has failed. RegisterSchemaBindingFailure
 * ties this state together by recording a binding failure during a listing and rethrowing it
 * otherwise.
 */
#region ================================================================   Using directives   ================================================================

using Teltera.AdHoc.Database;

using System;
using System.Drawing;

#endregion

namespace Teltera.AdHoc
{
   public class ReportListAuxData
   {
      /// <summary>
      /// During a listing, the failure is logged to the ReportsHandling area, SchemaBindingFailed
      /// is set, and the method returns normally. Otherwise the same exception is rethrown to the
      /// caller.
      /// </summary>
      internal void RegisterSchemaBindingFailure(Exception e)
      {
         if (ForReportsListing)
         {
            Log.WriteToLog(LogArea.ReportsHandling, LogCommand.AddSimpleMessage, "Bind to schema failed: " + e.Message);
            SchemaBindingFailed = true;
         }
         else
            throw e;
      }
      /// <summary>
      /// Chooses between flagging and rethrowing in RegisterSchemaBindingFailure. It is public, set
      /// after construction and defaults to false.
      /// </summary>
      public bool ForReportsListing;

      internal readonly string Text_Table                             ;
      internal readonly string Text_AccessToIsNotAllowed              ;
      internal readonly bool   Setting_ViewsOnly                      ;
      /// <summary>
      /// Stores whatever array AdHocSettings.VisibleDataSourcesLower returns, without copying it.
      /// </summary>
      internal readonly string[] Setting_VisibleDataSourcesLower      ;
      internal readonly FormatCollection Setting_DrillDownStyle       ;
      internal readonly bool Setting_UseReportID                      ;
      internal readonly Color Setting_BorderColor                     ;
      internal readonly Color Setting_HeaderColor                     ;
      internal readonly Color Setting_ItemColor                       ;
      internal readonly Color Setting_AlternatingItemColor            ;
      internal readonly Color Setting_HeaderForegroundColor           ;
      internal readonly Color Setting_ItemForegroundColor             ;
      internal readonly int   Setting_DefaultLinesPerItem             ;
      internal readonly int Setting_DefaultItemsPerPage               ;
      internal readonly string Setting_CurrentUserName                ;
      internal readonly bool Setting_CurrentUserIsAdmin               ;
      internal readonly string Setting_DefaultVisibilityForNonAdmins  ;
      internal readonly bool   Setting_ShowVisualGroupLabels          ;
      internal readonly bool   Setting_GenerateThumbnails;
      internal readonly string[] Setting_CurrentUserRoles;
      internal readonly float Setting_MaxVersion                      ;
      internal readonly bool     ReportListCacheStorageActive         ;
      internal readonly ReportSetEventWatcherCollection Setting_ReportSetEventWatchers;
      internal readonly string Setting_CurrentUserTenantId            ;
      internal readonly string Setting_ResponseServerWithDelimiter;
      internal readonly string Setting_ResourcesProviderWithDelimiter;
      internal readonly bool Setting_CacheReports;
      internal readonly string Setting_SavedReportsTable;
      internal readonly string Setting_ReportsPath;

      /// <summary>
      /// Holds the result of AdHocConfig.ListTenants(true), fetched once at construction.
      /// </summary>
      internal readonly string[] ListTenantsTrueTrue;
      internal readonly char Setting_CategoryCharacter;
      internal readonly bool Setting_CheckUserPermission;

      /// <summary>
      /// Driver always comes from AdHocContext, while DatabaseSchema comes from the constructor
      /// argument, so the schema need not be the driver's own.
      /// </summary>
      internal readonly Driver Driver;
      internal readonly DatabaseSchema DatabaseSchema;
      internal readonly AdHocConfig AdHocConfig;
      internal readonly License       License;
      /// <summary>
      /// A settable switch that turns SkipSchemaBinding on regardless of ReportToLoad.
      /// </summary>
      internal bool ForceSkipSchemaBinding { get; set; }
      /// <summary>
      /// True when forced, or when ReportToLoad is set and has the DoNotBindToDatabaseSchema load
      /// option. With ReportToLoad null, only the forced flag counts.
      /// </summary>
      internal bool SkipSchemaBinding
      {
         get
         {
            return ForceSkipSchemaBinding || (ReportToLoad != null && ReportToLoad.OptionActive(ReportSetLoadOptions.DoNotBindToDatabaseSchema));
         }
      }
      /// <summary>
      /// Set only by RegisterSchemaBindingFailure during a listing, and never reset in this class.
      /// </summary>
      public bool SchemaBindingFailed;

      /// <summary>
      /// The report whose load options SkipSchemaBinding consults. It may be null.
      /// </summary>
      public ReportInfo ReportToLoad;

      /// <summary>
      /// Every readonly field is filled here, so changes to AdHocSettings made after construction
      /// do not reach this instance.
      /// </summary>
      /// <summary>
      /// Takes the schema of the current driver.
      /// </summary>
      internal ReportListAuxData() : this(AdHocContext.Driver.DatabaseSchema)
      {
      }

      /// <summary>
      /// Receives the schema separately. The parameterless constructor forwards the current
      /// driver's schema, while other callers may pass any schema.
      /// </summary>
      internal ReportListAuxData(DatabaseSchema databaseSchema)
      {
         Text_Table                    = ManagedResources.Instance[@"Table"                        ];
         Text_AccessToIsNotAllowed     = ManagedResources.Instance[@"AccessToIsNotAllowed"         ];
         Setting_ViewsOnly             = AdHocSettings.ViewsOnly;
         Setting_VisibleDataSourcesLower = AdHocSettings.VisibleDataSourcesLower;
         Setting_DrillDownStyle        = AdHocSettings.DrillDownStyle;
         Setting_UseReportID           = AdHocSettings.UseReportID;
         Setting_BorderColor           = AdHocSettings.ReportBorderColor;
         Setting_HeaderColor           = AdHocSettings.ReportHeaderColor;
         Setting_ItemColor             = AdHocSettings.ReportItemColor;
         Setting_AlternatingItemColor  = AdHocSettings.ReportAlternatingItemColor;
         Setting_HeaderForegroundColor = AdHocSettings.HeaderForegroundColor;
         Setting_ItemForegroundColor   = AdHocSettings.ItemForegroundColor;
         Setting_DefaultLinesPerItem   = AdHocSettings.DefaultLinesPerItem;
         Setting_DefaultItemsPerPage   = AdHocSettings.DefaultItemsPerPage;
         Setting_CurrentUserName       = AdHocSettings.CurrentUserName;
         Setting_CurrentUserIsAdmin    = AdHocSettings.CurrentUserIsAdmin;
         Setting_DefaultVisibilityForNonAdmins  = AdHocSettings.DefaultVisibilityForNonAdmins;
         Setting_ShowVisualGroupLabels = AdHocSettings.ShowVisualGroupLabels;
         Setting_GenerateThumbnails = AdHocSettings.GenerateThumbnails;
         Setting_CurrentUserRoles = AdHocSettings.CurrentUserRoles;
         Setting_MaxVersion            = AdHocSettings.MaxVersion;
         // The only value here taken from LrcStorage instead of AdHocSettings.
         ReportListCacheStorageActive  = LrcStorage.Active;
         Setting_ReportSetEventWatchers= AdHocSettings.ReportSetEventWatchers;
         Setting_CurrentUserTenantId   = AdHocSettings.CurrentUserTenantId;
         Setting_ResponseServerWithDelimiter = AdHocSettings.ResponseServerWithDelimiter;
         Setting_ResourcesProviderWithDelimiter = AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter;
         Setting_CacheReports = AdHocSettings.CacheReports;
         Setting_SavedReportsTable = AdHocSettings.SavedReportsTable;
         Setting_ReportsPath = AdHocSettings.ReportsPath;
         ListTenantsTrueTrue           = Teltera.AdHoc.AdHocConfig.ListTenants(true);
         Setting_CategoryCharacter     = AdHocSettings.CategoryCharacter;

         Setting_CheckUserPermission = AdHocSettings.CheckUserPermission;

         Driver           = AdHocContext.Driver;
         DatabaseSchema   = databaseSchema;
         AdHocConfig     = AdHocSettings.AdHocConfig;
         License          = Teltera.AdHoc.License.Current;
      }

   }

}
