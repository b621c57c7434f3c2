/*
 * Builds a review form for the EtlReportSet kept in session on every request. The form shows the
 * data source name and, for each field, an include checkbox, its name, up to three sample values,
 * a type dropdown and, for text fields, a size box. When Continue posts back, UpdateReportSet
 * reads those controls back by their indexed IDs into the set. Csv2Sql then creates and fills the
 * SQL table, the datasource lists and schema cache are refreshed, and the user is redirected to
 * the report designer. If session instead holds an ERSCollection, every set in it with fields
 * becomes a table at once and no form is shown.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using Teltera.AdHoc;

namespace Teltera.Etl
{
    public class ConfigureDataControl : System.Web.UI.UserControl
    {
        // page_load puts the review forms back on the screen.
        // the form is rebuilt from a serverside object containing the data and metadata ,
        // and the controls are named with the index of the field so that the
        // metadata can be updated by the page_button event.
        protected void Page_Load(object sender, System.EventArgs e)
        {
         // A waiting collection takes priority: AutoCreateTables ends with Response.Redirect,
         // which ends the response, so the form below is only built when no collection is pending.
         if (Session["ERSCollection"] != null)
            {
                AutoCreateTables();
            }

            {
                TextBox srcBox;

                DropDownList typeBox;
                Button createButton;
                CheckBox includeBox;

                // The form is rebuilt on postbacks too, so the controls exist under the same IDs
                // before the Click event fires; without that the posted values and the button
                // handler could not be restored. Session must hold an EtlReportSet under this key
                // here.
                EtlReportSet Ers = (EtlReportSet)Session["EtlReportSet"];

                this.Controls.Add(new LiteralControl("<table class=ReportTable>"));
                this.Controls.Add(new LiteralControl("<tr class=ReportItem><td colspan=5>"));
                this.Controls.Add(new LiteralControl("DataSource Name:  "));
                srcBox = new TextBox();
                srcBox.ID  = "Datasource";
                srcBox.CssClass = "ParmInputText";
                srcBox.Text = Ers.DataSourceName;
                this.Controls.Add(srcBox);
                this.Controls.Add(new LiteralControl("</td></tr>"));
                this.Controls.Add(new LiteralControl("<tr class=ReportItem><td colspan=6>&nbsp;</td></tr>"));
                this.Controls.Add(new LiteralControl("<tr class=ReportItem><td colspan=6>&nbsp;</td></tr>"));

                this.Controls.Add(new LiteralControl("<tr class=ReportHeader>"));
                this.Controls.Add(new LiteralControl("<td></td>"));
                this.Controls.Add(new LiteralControl("<td>Field</td>"));
                this.Controls.Add(new LiteralControl("<td>Row 1</td>"));
                this.Controls.Add(new LiteralControl("<td>Row 2</td>"));
                this.Controls.Add(new LiteralControl("<td>Row 3</td>"));
                this.Controls.Add(new LiteralControl("<td>Type</td>"));
                this.Controls.Add(new LiteralControl("<td>Size</td>"));
                this.Controls.Add(new LiteralControl("</tr>"));

                // Field x gets controls named Col{x}, header{x}, type{x} and, for text types,
                // override{x}; UpdateReportSet finds them with the same prefixes and index, so the
                // two must stay in step.
                for(int x = 0; x < Ers.Fields.Count; x++)
                {
                    if( x % 2 == 0)
                        this.Controls.Add(new LiteralControl("<tr class=ReportItem>"));
                    else
                        this.Controls.Add(new LiteralControl("<tr class=AlternatingItem>"));
                            
                            // checkbox
                            this.Controls.Add(new LiteralControl("<td>"));
                            includeBox = new CheckBox();
                            includeBox.ID  = "Col" + x.ToString();
                            // Every field starts included; clearing the box makes UpdateReportSet
                            // blank the field's name, and Csv2Sql then leaves that field out of
                            // the table.
                            includeBox.Checked = true;
                            includeBox.CssClass = "ParmInputText";
                            this.Controls.Add(includeBox);
                            this.Controls.Add(new LiteralControl("</td>"));
                            
                            // textbox
                            this.Controls.Add(new LiteralControl("<td>"));
                            srcBox = new TextBox();
                            srcBox.ID  = "header" + x.ToString();
                            srcBox.CssClass = "ParmInputText";
                            srcBox.Text = ((Field)Ers.Fields[x]).Name;
                            // Disabled, so the user can include or exclude a field here but not
                            // rename it; UpdateReportSet still reads the name back from this box.
                            srcBox.Enabled = false;
                            this.Controls.Add(srcBox);
                            this.Controls.Add(new LiteralControl("</td>"));

                            // Shows the rows at ReportData indexes 1 to 3; index 0 is never shown,
                            // and CreateTableFromReportSet's insert loop also starts at 1.
                            // Example: with ReportData.Length 3, rows 1 and 2 are shown and the
                            // third cell stays empty.
                            for(int i = 1; i <= 3; i++ )
                            {
                                this.Controls.Add(new LiteralControl("<td>" ));

                                if(Ers.ReportData.Length > i)
                                {
                                    // A null row or one shorter than the field list throws here;
                                    // the empty catch leaves that cell blank instead of failing
                                    // the page.
                                    try 
                                    {
                                        // The value is HTML-encoded for display after ##COMMA##
                                        // markers are turned back into commas.
                                        this.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(((string[])Ers.ReportData.GetValue(i))[x].Replace("##COMMA##", ","))));
                                    }
                                    catch
                                    { }
                                }
                                  
                                this.Controls.Add(new LiteralControl("</td>"));
                            }
                            // dropdownlist
                            this.Controls.Add(new LiteralControl("<td>"));
                            typeBox = new DropDownList();
                            typeBox.Items.Add(new ListItem("Date and Time", "datetime"));
                            typeBox.Items.Add(new ListItem("Number", "int"));
                            typeBox.Items.Add(new ListItem("Decimal Number", "float"));
                            typeBox.Items.Add(new ListItem("Money", "money"));
                            typeBox.Items.Add(new ListItem("Text", "nvarchar"));

                            // Selects the item whose value equals the stored type; any nvarchar(n)
                            // type selects Text, because SelectDropdownItem matches on the
                            // nvarchar prefix.
                            SelectDropdownItem(((Field)Ers.Fields[x]).Type, typeBox);

                            typeBox.ID = "type" + x.ToString();
                            typeBox.CssClass = "ParmInputDropDown";
                            this.Controls.Add(typeBox);
                             
                            this.Controls.Add(new LiteralControl("</td>"));

                            // textbox
                            this.Controls.Add(new LiteralControl("</td>"));
                            this.Controls.Add(new LiteralControl("<td>" ));
                            // The size box exists only for fields already typed as text. If the
                            // user switches another field to Text, no override box is found,
                            // UpdateReportSet's lookup throws inside its try, and the size falls
                            // back to 255.
                            if(((Field)Ers.Fields[x]).Type.Contains("nvarchar"))
                            {
                                srcBox = new TextBox();      
                                srcBox.Text = ((Field)Ers.Fields[x]).Size.ToString();
                                srcBox.Width = 40;
                                srcBox.ID  = "override" + x.ToString();
                                srcBox.CssClass = "ParmInputText";
                                this.Controls.Add(srcBox);
                            }
                            this.Controls.Add(new LiteralControl("</td>"));
                            this.Controls.Add(new LiteralControl("</tr>"));
                }      
                    
                    this.Controls.Add(new LiteralControl("<tr class=ReportItem><td colspan=5>"));
                    createButton = new Button();
                    createButton.ID = "ButtonCreateTable" ;
                    createButton.CssClass = "ParmInputButton";
                    createButton.Text = "Continue";
					// The handler is attached on every load because the button is created anew on
					// each request.
					createButton.Click +=new EventHandler(ButtonCreateTable_Click);
                    this.Controls.Add(createButton); 
                    this.Controls.Add(new LiteralControl("</td>"));
                    this.Controls.Add(new LiteralControl("</tr>"));
                    this.Controls.Add(new LiteralControl("</table>"));      
            }
        }

        private void AutoCreateTables()
        {
          // Each set in the collection becomes its own table, and sets whose Fields is null are
          // skipped. The datasource lists and schema cache are refreshed once after all tables
          // exist.
          EtlReportSetCollection coll =  (EtlReportSetCollection) Session["ERSCollection"];

          Csv2Sql c2s;
          
          foreach(string ers in coll.Keys)
          {
              c2s = new Csv2Sql();
              c2s.ConnectionString = AdHocSettings.SqlServerConnectionString;
              c2s.EtlRS = coll[ers];
              if (c2s.EtlRS.Fields != null)
              {
                  c2s.CreateTableFromReportSet(Session["SelectedRoleList"]);
              }
              c2s = null;
          }

          Util.UpdateDatasources();
          Util.SetVisibleDataSources();
          AdHocContext.Driver.InvalidateSchemaCache();

          

          // Cleared before the redirect so a later Page_Load does not create the same tables
          // again.
          Session["ERSCollection"] = null;
          Session["SelectedRoleList"] = null;

          Response.Redirect(AdHocSettings.ReportDesignerUrl);
        }

        /// <summary>
        /// A tab wins over a comma: "a\tb,c" gives a tab. Both other branches return a comma, so a
        /// line with neither character still gets a comma.
        /// </summary>
        string GetDelimiter(string line)
        {
            if (line.Split("\t".ToCharArray()).Length > 1)
                return "\t";
            else if (line.Split(",".ToCharArray()).Length > 1)
                return ",";
            else
                return ",";
        }

        protected void ButtonCreateTable_Click(object sender,EventArgs e)
        {
            // Copies the user's edits into the session set first; Csv2Sql reads names, types and
            // sizes from that set, so without this the table would be built from the unreviewed
            // values.
            UpdateReportSet( (EtlReportSet)Session["EtlReportSet"]);

            Csv2Sql c2s = new Csv2Sql();

            c2s.ConnectionString = AdHocSettings.SqlServerConnectionString;
            c2s.EtlRS = (EtlReportSet)Session["EtlReportSet"];
            
            c2s.CreateTableFromReportSet(Session["SelectedRoleList"]);
            
            // Cleared once the table exists, so a reload does not build it again.
            Session["EtlReportSet"] = null;
            Session["SelectedRoleList"] = null;

            Util.UpdateDatasources();
            Util.SetVisibleDataSources();
            AdHocContext.Driver.InvalidateSchemaCache();

            Response.Redirect(AdHocSettings.ReportDesignerUrl);
        }

        /// <summary>
        /// Runs the query and returns column 0 of each row of the table named "Table", as strings
        /// in row order. An empty result gives an empty array, and a failure while copying returns
        /// null.
        /// </summary>
        public string [] GetDataArray(string sqlquery)
        {
            Array returnarray;

            int counter = 0;
          
            DataSet ds = AdHocContext.Driver.ExecuteDataSet(sqlquery );
   
            int records = ds.Tables["Table"].Rows.Count;
            
            try
            {
                returnarray = Array.CreateInstance(typeof(string),ds.Tables["Table"].Rows.Count);

                foreach(DataRow row in ds.Tables["Table"].Rows)
                {
                    returnarray.SetValue(row[0].ToString(),counter);
                    counter++;
                }
            
                return (string[])returnarray;
            }
            catch
            {
                return null;
            }
      }

      private void SetVisualTables()
      {

      }

      /// <summary>
      /// Case-insensitive comparison through ToLower on both sides; an empty array gives false.
      /// </summary>
      bool FindStringInArray(string[] sarray, string value)
      {
          foreach(string s in sarray)
          {
              if(s.ToLower() == value.ToLower())
                  return true;
          }
          return false;
      }

      #region EtlReportSet
      
      /// <summary>
      /// Stops at the first match: either an exact value or, for any nvarchar key, the first
      /// nvarchar item, so "nvarchar(63)" selects Text. A key that matches nothing selects no item,
      /// and the list then shows its first item.
      /// </summary>
      private void SelectDropdownItem(string key,DropDownList dropdown)
      {
         foreach(ListItem item in dropdown.Items)
         {
             if(item.Value == key || 
             (key.Contains("nvarchar") && item.Value.Contains("nvarchar")) )
             {
                 item.Selected = true;
                  break;
             }
         }  
      }
      
      /// <summary>
      /// Reads the form back into the set by control ID. It must run after Page_Load has rebuilt
      /// the controls, because FindControl looks them up by the same indexed names.
      /// </summary>
      public void UpdateReportSet(EtlReportSet EReportSet)
      {
          EtlReportSet ers = EReportSet;
         
          ers.DataSourceName = ((TextBox)this.FindControl("Datasource")).Text;
          
          string typedef;
          for(int i=0; i < ers.Fields.Count;i++)
          {
              // An unchecked include box leaves the name empty, and a field without a name is not
              // created in the table.
              ((Field)ers.Fields[i]).Name = ((CheckBox)this.FindControl("Col" + i.ToString())).Checked ? ((TextBox)this.FindControl("header" + i.ToString())).Text : ""; 
              
              // Text types take their size from the override box: "100" gives nvarchar(100), while
              // an empty, non-numeric or missing box gives nvarchar(255). Other types keep the
              // dropdown value, such as "int".
              typedef = ((DropDownList)this.FindControl("type" + i.ToString())).SelectedValue;
              if (typedef.Contains("nvarchar"))
              {
                  try
                  {
                      typedef = "nvarchar(" + int.Parse(((TextBox)this.FindControl("override" + i.ToString())).Text).ToString() + ")";
                  }
                  catch
                  {
                      typedef = "nvarchar(255)";
                  }
              }

              ((Field)ers.Fields[i]).Type = typedef;
          }        
                    
          // Stores the updated set back under the session key that the click handler and Csv2Sql
          // use.
          Session["EtlReportSet"]= ers;
      }
      #endregion
   }
}
