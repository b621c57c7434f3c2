using System;
using System.Web;

namespace Teltera.AdHoc
{
   /// <summary>
   /// Flattened summary of one report, used for the report list.
   /// </summary>
   public class ReportInfoLite
   {
      public string ImgUrl;
      public string Name;
      public string Category;
      public string CategoryFull;          // in ReportInfo the full category contains the main and sub categories seperated by a separator char; in the lite version we have '.Category' for the main category and '.Subcategory' for the subcategory
      public string Subcategory;
      public string[] Subcategories;
      public bool Dashboard;
      public string UrlEncodedName;        // used in reportlist_frames_js.html
      public string UrlEncodedCategory;    // used in reportlist_frames_js.html
      public bool ReadOnly;
      public bool ViewOnly;
      public bool IsLocked;
      public String ReportDesignerType;
      public bool CsvOnly;

      public ReportInfoLite()
      {
      }

      /// <summary>
      /// Splits the category at the first categoryCharacter. For example, with '\' and
      /// "Sales\East\2020", Category is "Sales", Subcategory is "East\2020" and Subcategories is
      /// ["East","2020"].
      /// </summary>
      public void Initialize(char categoryCharacter, ReportInfo ri, ReportSet rs)
      {
         string sSlash = categoryCharacter.ToString();
         string category = ri.Category;

         ImgUrl = "";
         Name = ri.Name;
         // A null category stays null here, while Subcategory becomes "".
         Category = category != null && category.Contains(sSlash) ? category.Substring(0, category.IndexOf(categoryCharacter)) : category;
         Subcategory = category != null && category.Contains(sSlash) ? category.Substring(category.IndexOf(categoryCharacter) + 1) : "";
         CategoryFull = category;
         ReportDesignerType = rs.ReportSetDesigner.ToString();

         // With no separator, Subcategories is left unset (null for a new instance), not an empty
         // array.
         if (category != null && category.Contains(sSlash))
         {
            string[] items = category.Split(categoryCharacter);
            Subcategories = new string[items.Length - 1];
            Array.Copy(category.Split(categoryCharacter), 1, Subcategories, 0, Subcategories.Length);
         }

         Dashboard = ri.Dashboard;
         UrlEncodedName = ri.UrlEncodedName;
         UrlEncodedCategory = System.Web.HttpUtility.UrlEncode(category);          // the reason for 'UrlEncode' - we want to have a valid URL in 'reportlist_frames_js.html'; when we later pass the category (in the URL) to the server, we need to have valid chars, e.g. separator would have to be escaped, such as '~.'
         ReadOnly = rs.ReadOnly;
         ViewOnly = rs.ViewOnly;
         IsLocked = rs.IsLocked;
         CsvOnly = rs.CsvOnly;
      }
   }
}
