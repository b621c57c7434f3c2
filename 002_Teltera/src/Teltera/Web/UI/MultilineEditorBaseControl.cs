/*
 * Abstract base for editors that render a list of items as rows of an HTML table, adding blank
 * rows for new entries and client-side drag-and-drop reordering. On postback OnInit rebuilds
 * InternalItems by calling CreateItem for each index up to MaxRowCount, and CreateChildControls
 * adds the empty Content placeholder. OnPreRender then fills that placeholder through
 * CreateContentControls, which calls CreateHeader once and then CreateRow for each stored item and
 * for each blank row. Row limits and the table id reach client script through the table's min, max
 * and def attributes and a startup script. Image URL properties fall back to AdHocSettings paths
 * when no value is set.
 */
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    // Used for multi-line objects like calculations, sub-reports, etc.
    // Includes the plus, minus, up and down arrow toolbar.
    // Also includes the overall object list-only + button for adding a new object.
    public abstract class MultilineEditorBaseControl : EditorBaseControl
    {
        private int _min = 1; // This is so any after-load object always has a blank at the end.
        /// <summary>
        /// Caps both the rows rendered and the number of CreateItem calls on postback.
        /// </summary>
        private int _max = 1000;
        private int _defaultRowCount = 1;
        private bool _showHeader = true;
        /// <summary>
        /// When true, one blank row follows the items once they reach the default row count.
        /// </summary>
        private bool _createExtraRow = true;
        /// <summary>
        /// Stays null until CreateChildControls runs.
        /// </summary>
        private PlaceHolder _content = null;

        /// <summary>
        /// Read from the resources once, when the control is constructed.
        /// </summary>
        private string _removeImageHint = Teltera.AdHoc.ManagedResources.Instance["Delete"];
        private string _removeImageUrl = null;
        private string _removeImageAlt = "X";

        private string _insertAboveImageHint = "";
        private string _insertAboveImageUrl = null;
        private string _insertAboveImageAlt = "IA";

        private string _insertBelowImageHint = "";
        private string _insertBelowImageUrl = null;
        private string _insertBelowImageAlt = "IB";

        private string _moveUpImageHint = "";
        private string _moveUpImageUrl = null;
        private string _moveUpImageAlt = "MU";

        private string _moveDownImageHint = "";
        private string _moveDownImageUrl = null;
        private string _moveDownImageAlt = "MD";

        private string _plusImageUrl = null;

        /// <summary>
        /// Written verbatim into the opening table tag.
        /// </summary>
        private string _contentTableAttributes = "";

        public int MinRowCount
        {
            get { return _min; }
            set { _min = value; }
        }

        public int MaxRowCount
        {
            get { return _max; }
            set { _max = value; }
        }

        public int DefaultRowCount
        {
            get { return _defaultRowCount; }
            set { _defaultRowCount = value; }
        }

        /// <summary>
        /// This is null before CreateChildControls, so derived classes should only use it from that
        /// point on.
        /// </summary>
        protected PlaceHolder Content { get { return _content; } }

        public bool ShowHeader
        {
            get { return _showHeader; }
            set { _showHeader = value; }
        }

        public bool CreateExtraRow
        {
            get { return _createExtraRow; }
            set { _createExtraRow = value; }
        }

        public string RemoveImageUrl
        {
            get
            {
                if (_removeImageUrl == null)
                {
                    // With ImagesPath "/img/" this gives "/img/delete-red.gif". With an empty
                    // ImagesPath the image is requested from the resources provider URL as
                    // "image=delete-red.gif".
                    return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=delete-red.gif" : AdHocSettings.ImagesPath + "delete-red.gif";
                }
                return _removeImageUrl;
            }
            set { _removeImageUrl = value; }
        }

        public string RemoveImageHint
        {
            get { return _removeImageHint; }
            set { _removeImageHint = value; }
        }

        public string RemoveImageAlt
        {
            get { return _removeImageAlt; }
            set { _removeImageAlt = value; }
        }

        public string InsertAboveImageUrl
        {
            get
            {
                // Uses the same fallback as RemoveImageUrl, with insert-above.gif.
                if (_insertAboveImageUrl == null) return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=insert-above.gif" : AdHocSettings.ImagesPath + "insert-above.gif";
                return _insertAboveImageUrl;
            }
            set { _insertAboveImageUrl = value; }
        }

        public string InsertAboveImageHint
        {
            get { return _insertAboveImageHint; }
            set { _insertAboveImageHint = value; }
        }

        public string InsertAboveImageAlt
        {
            get { return _insertAboveImageAlt; }
            set { _insertAboveImageAlt = value; }
        }

        public string InsertBelowImageUrl
        {
            get
            {
                // Uses the same fallback as RemoveImageUrl, with insert-below.gif.
                if (_insertBelowImageUrl == null) return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=insert-below.gif" : AdHocSettings.ImagesPath + "insert-below.gif";
                return _insertBelowImageUrl;
            }
            set { _insertBelowImageUrl = value; }
        }

        public string InsertBelowImageHint
        {
            get { return _insertBelowImageHint; }
            set { _insertBelowImageHint = value; }
        }

        public string InsertBelowImageAlt
        {
            get { return _insertBelowImageAlt; }
            set { _insertBelowImageAlt = value; }
        }

        public string MoveUpImageUrl
        {
            get
            {
                // Uses the same fallback as RemoveImageUrl, with move-up.gif.
                if (_moveUpImageUrl == null) return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-up.gif" : AdHocSettings.ImagesPath + "move-up.gif";
                return _moveUpImageUrl;
            }
            set { _moveUpImageUrl = value; }
        }

        public string MoveUpImageHint
        {
            get { return _moveUpImageHint; }
            set { _moveUpImageHint = value; }
        }

        public string MoveUpImageAlt
        {
            get { return _moveUpImageAlt; }
            set { _moveUpImageAlt = value; }
        }

        public string MoveDownImageUrl
        {
            get
            {
                // Uses the same fallback as RemoveImageUrl, with move-down.gif.
                if (_moveDownImageUrl == null) return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-down.gif" : AdHocSettings.ImagesPath + "move-down.gif";
                return _moveDownImageUrl;
            }
            set { _moveDownImageUrl = value; }
        }

        public string MoveDownImageHint
        {
            get { return _moveDownImageHint; }
            set { _moveDownImageHint = value; }
        }

        public string MoveDownImageAlt
        {
            get { return _moveDownImageAlt; }
            set { _moveDownImageAlt = value; }
        }

        public string PlusImageUrl
        {
            get {
                // Uses the same fallback as RemoveImageUrl, with add.gif.
                if (_plusImageUrl == null) return string.IsNullOrEmpty(AdHocSettings.ImagesPath) ? AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=add.gif" : AdHocSettings.ImagesPath + "add.gif";
                return _plusImageUrl; }
            set { _plusImageUrl = value; }
        }

        public string ContentTableAttributes
        {
            get { return _contentTableAttributes; }
            set { _contentTableAttributes = value; }
        }

        /// <summary>
        /// Derived classes must assign this list. OnInit skips the rebuild when it is null, but
        /// CreateContentControls reads Count without a null check.
        /// </summary>
        protected IList InternalItems { get; set; }

        // abstract methods for implementers to instantiate and populate
        protected abstract Control CreateRow(object o, int index);
        /// <summary>
        /// Rebuilds the item at the given index from posted data. Returning null leaves that index
        /// out of InternalItems.
        /// </summary>
        protected abstract object CreateItem(int index);

        /*
         * Allows implementers to add a "header".
         * It is placed within the Content PlaceHolder when CreateContentControls is called.
         */
        protected virtual Control CreateHeader()
        {
            // The default adds an empty placeholder, so no header appears.
            return new PlaceHolder();
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            // Created empty here and filled later during prerender.
            _content = new PlaceHolder();
            Controls.Add(_content);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            // Building rows here rather than in CreateChildControls means changes made to
            // InternalItems during load and event handlers are rendered.
            CreateContentControls();
            base.OnPreRender(e);
        }

        protected virtual void CreateContentControls()
        {
            RegisterStartupScripts();
            // Client script reads min, max and def from these unquoted table attributes.
            Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}\" min={1} max={2} def={3} {4}>", ClientID, _min, _max, _defaultRowCount, ContentTableAttributes)));
            Content.Controls.Add(CreateHeader());
            int x = InternalItems.Count;
            // Rows for stored items stop at _max, so items beyond it are not shown.
            for (int i = 0; i < x && i < _max; i++)
            {
                Control row = CreateRow(InternalItems[i], i);
                if (row != null) Content.Controls.Add(row);
            }

            // Add the new row for the next index if the index is less than the max, and
            //   if we haven't used up our default row count just yet.
            // Once the default row count is used up, one extra row is added if CreateExtraRow is true.
            int defaultCount = System.Math.Max(_min, _defaultRowCount);
            // With min 1, default 1, three items and CreateExtraRow true, this gives 4, so one
            // blank row at index 3. With no items and default 3, the value stays 3 and three blank
            // rows are made.
            if (defaultCount <= x) defaultCount = x + (CreateExtraRow ? 1 : 0);
            for (int i = x; i < defaultCount && i < _max; i++)
            {
                // A null item asks the implementer for an empty row to enter a new object.
                Control row = CreateRow(null, i);
                if (row != null) Content.Controls.Add(row);
            }
            Content.Controls.Add(new LiteralControl("</table>"));
        }

        protected void RegisterStartupScripts()
        {
            // Keyed by ClientID, so each control instance registers its own script. Every instance
            // assigns the same global MEBC_ShowDatabaseTypes as lower-case true or false, and on
            // window load makes the table a drag source and drop target.
            AdHoc.Utility.RegisterStartupScript(this, 
                ClientID,
                "<script type='text/javascript' language='javascript'>"+
                    "var MEBC_ShowDatabaseTypes = " + AdHocSettings.ShowDatabaseTypes.ToString().ToLower() + ";"+
                    "Ext.EventManager.on(window, 'load', function(){"+
                        "var table=document.getElementById('"+ClientID+"');"+
                        "new AdHoc.TableRowDragZone(table);"+
                        "new AdHoc.TableRowDropZone(table);"+
                    "});"+
                "</script>");
        }

        protected override void RegisterClientScripts()
        {
            base.RegisterClientScripts();
            // Adds the client script registered under the name "MultilineEditorBaseControl" on top
            // of the base class scripts.
            Utility.RegisterResponseServerScript("MultilineEditorBaseControl");
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
            // On postback the list is rebuilt from posted data before load, replacing any earlier
            // contents.
            if (Utility.PageIsPostBack(Page))
            {
                if (InternalItems != null)
                {
                    InternalItems.Clear();
                    // This calls CreateItem for every index from 0 to MaxRowCount-1, which is 1000
                    // calls by default. Because null results are skipped, later items move down to
                    // fill the gaps in the list.
                    for (int i = 0; i < MaxRowCount; i++)
                    {
                        object item = CreateItem(i);
                        if (item != null) InternalItems.Add(item);
                    }
                }
            }

            /*
             * All this drag and drop stuff.
             */
            Utility.RegisterCss(Page, "ext-all", this);
            // These style sheets support the drag-and-drop table set up by RegisterStartupScripts.
            Utility.RegisterCss(Page, "extjs-core", this);
            Utility.RegisterCss(Page, "extjs-dd", this);
            Utility.RegisterCss(Page, "extjs-tableDragDrop", this);
            Utility.RegisterStyle(this, "ModalDialogCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=ModalDialogStyle"));
            Utility.RegisterStyle(this, "reportThumbnailCss", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=reportThumbnail"));

            // Each image path comes from GetImageUrl, so the form and date picker styles follow
            // the configured image location.
            Utility.RegisterStyle(this, "DTFStyle"," .x-form-text,textarea .x-form-field{background:#fff url('" + AdHoc.Utility.GetImageUrl("text-bg.gif") + "') repeat-x 0 0;}\n" +
                " .x-form-field-wrap .x-form-trigger{background:transparent url('" + AdHoc.Utility.GetImageUrl("trigger.gif") + "') no-repeat 0 0;}\n" +
                " .x-form-field-wrap .x-form-date-trigger{background-image:url('" + AdHoc.Utility.GetImageUrl("date-trigger.gif") + "');}\n" +
                " .x-btn-left{background:url('" + AdHoc.Utility.GetImageUrl("btn-sprite.gif") + "') no-repeat 0 0;}\n" +
                " .x-btn-right{background:url('" + AdHoc.Utility.GetImageUrl("btn-sprite.gif") + "') no-repeat 0 -21px;}\n" +
                " .x-btn-center{background:url('" + AdHoc.Utility.GetImageUrl("btn-sprite.gif") + "')  repeat-x 0 -42px;}\n" +
                " .x-btn-menu-arrow-wrap .x-btn-center button{background:transparent url('" + AdHoc.Utility.GetImageUrl("btn-arrow.gif") + "') no-repeat left 3px;}\n" +
                " .x-btn-with-menu .x-btn-center em{background:transparent url('" + AdHoc.Utility.GetImageUrl("toolbar_btn-arrow.gif") + "') no-repeat right 0;}\n" +
                " .x-btn-text-icon .x-btn-with-menu .x-btn-center em{background:transparent url('" + AdHoc.Utility.GetImageUrl("toolbar_btn-arrow.gif") + "') no-repeat right 3px;}\n" +
                " .x-date-middle,.x-date-left,.x-date-right{background:url('" + AdHoc.Utility.GetImageUrl("hd-sprite.gif") + "') repeat-x 0 -83px;}\n" +
                " .x-date-middle .x-btn-with-menu .x-btn-center em{background: transparent url('" + AdHoc.Utility.GetImageUrl("btn-arrow-light.gif") + "') no-repeat right 0;}\n" +
                "  .x-date-right a{background-image:url('" + AdHoc.Utility.GetImageUrl("right-btn.gif") + "');}\n" +
                "  .x-date-left a{background-image:url('" + AdHoc.Utility.GetImageUrl("left-btn.gif") + "');}\n" +
                "  .x-date-mp-ybtn a{background:transparent url('" + AdHoc.Utility.GetImageUrl("tool-sprites.gif") + "') no-repeat;}"
            );

            // Imports the time picker style sheet from the resources provider.
            Utility.RegisterStyle(this, "jquery-ui-timepicker-addon", string.Format("@import url({0});", AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "css=jquery-ui-timepicker-addon"));

            // Sets the icons shown while dragging a row over a valid or an invalid drop position.
            Utility.RegisterStyle(this, "DragDopStyles","\n .x-dd-drop-nodrop .x-dd-drop-icon{background-image: url('"+AdHoc.Utility.GetImageUrl("drop-no.gif")+"');}\n"+
                " .x-dd-drop-ok .x-dd-drop-icon{background-image: url('"+AdHoc.Utility.GetImageUrl("drop-yes.gif")+"');}");
        }
    }
}
