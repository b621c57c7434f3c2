using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Teltera.AdHoc;

namespace Teltera.Web.UI
{
    /// <summary>
    /// Represents a base class for controls that can edit lists of items, that are
    /// arranged as a matrix: row * col, where row = 1..5, col = 1..5.
    /// </summary>
    public abstract class MatrixEditorBaseControl : EditorBaseControl
    {
        #region Internal fields

        /// <summary>
        /// Bounds are written into the content table's attributes as minrow/maxrow/mincol/maxcol;
        /// they are not validated against each other or against colCount here.
        /// </summary>
        private int minRowCount = 1;
        private int maxRowCount = 5;
        private int minColCount = 1;
        private int maxColCount = 5;
        /// <summary>
        /// Columns at or beyond this index are passed to CreateCell with a null item even when
        /// items remain, so only colCount columns per row consume items.
        /// </summary>
        private int colCount = 1;
        private PlaceHolder content;
        private string contentTableAttributes = "";
        /// <summary>
        /// Rebuilt on every postback in OnInit from CreateItem, so its contents after Init reflect
        /// the posted form rather than any earlier state.
        /// </summary>
        private System.Collections.IList internalItems;

        /// <summary>
        /// Image hint text used in move up operations.
        /// </summary>
        public string MoveUpImageHint = "";

        /// <summary>
        /// Image alt text used in move up operations.
        /// </summary>
        public string MoveUpImageAlt = "MU";

        /// <summary>
        /// Image hint text used in move down operations.
        /// </summary>
        public string MoveDownImageHint = "";

        /// <summary>
        /// Image alt text used in move down operations.
        /// </summary>
        public string MoveDownImageAlt = "MD";

        /// <summary>
        /// Image hint text used in move left operations.
        /// </summary>
        public string MoveLeftImageHint = "";

        /// <summary>
        /// Image alt text used in move left operations.
        /// </summary>
        public string MoveLeftImageAlt = "ML";

        /// <summary>
        /// Image hint text used in move right operations.
        /// </summary>
        public string MoveRightImageHint = "";

        /// <summary>
        /// Image alt text used in move right operations.
        /// </summary>
        public string MoveRightImageAlt = "MR";

        /// <summary>
        /// Image URLs used in move and remove operations.
        /// </summary>
        private string moveUpImageUrl, moveDownImageUrl, moveLeftImageUrl, moveRightImageUrl, removeImageUrl;

        /// <summary>
        /// Image hint text used in remove operations.
        /// </summary>
        public string RemoveImageHint = ManagedResources.Instance["Delete"];

        /// <summary>
        /// Image alt text used in remove operations.
        /// </summary>
        public string RemoveImageAlt = "X";

        #endregion

        #region Public override properties

        /// <summary>
        /// Image URL used in the <i>move up</i> operations.
        /// </summary>
        public string MoveUpImageUrl
        {
            // An explicitly set URL, including an empty string, always wins; only null falls back
            // to the configured images path, then to the resources provider.
            get
            {
                if (moveUpImageUrl == null)
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.ImagesPath))
                    {
                        return AdHocSettings.ImagesPath + "move-up.gif";
                    }
                    return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-up.gif";
                }
                else
                    return moveUpImageUrl;
            }
            set
            {
                moveUpImageUrl = value;
            }
        }

        /// <summary>
        /// Image URL used in the <i>move down</i> operations.
        /// </summary>
        public string MoveDownImageUrl
        {
            get
            {
                if (moveDownImageUrl == null)
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.ImagesPath))
                    {
                        return AdHocSettings.ImagesPath + "move-down.gif";
                    }
                    return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-down.gif";
                }
                else
                    return moveDownImageUrl;
            }
            set
            {
                moveDownImageUrl = value;
            }
        }

        /// <summary>
        /// Image URL used in the <i>move left</i> operations.
        /// </summary>
        public string MoveLeftImageUrl
        {
            get
            {
                if (moveLeftImageUrl == null)
                {
                    // Unlike up, down and remove, left and right never use
                    // AdHocSettings.ImagesPath and always come from the resources provider when
                    // unset.
                    return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-left.gif";
                }
                else
                    return moveLeftImageUrl;
            }
            set
            {
                moveLeftImageUrl = value;
            }
        }

        /// <summary>
        /// Image URL used in the <i>move right</i> operations.
        /// </summary>
        public string MoveRightImageUrl
        {
            get
            {
                if (moveRightImageUrl == null)
                {
                    return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=move-right.gif";
                }
                else
                    return moveRightImageUrl;
            }
            set
            {
                moveRightImageUrl = value;
            }
        }

        /// <summary>
        /// Image URL used in the <i>remove</i> operations.
        /// </summary>
        public string RemoveImageUrl
        {
            get
            {
                if (removeImageUrl == null)
                {
                    if (!string.IsNullOrEmpty(AdHocSettings.ImagesPath))
                    {
                        return AdHocSettings.ImagesPath + "delete-red.gif";
                    }
                    return AdHocSettings.ResourcesProviderUniqueUrlWithDelimiter + "image=delete-red.gif";
                }
                else
                    return removeImageUrl;
            }
            set
            {
                removeImageUrl = value;
            }
        }

        /// <summary>
        /// Attributes of the table, that contains all chart's content.
        /// </summary>
        public string ContentTableAttributes
        {
            get
            {
                return contentTableAttributes;
            }
            set
            {
                contentTableAttributes = value;
            }
        }
        /// <summary>
        /// Minimum number of (editable) rows. <b>Default value: 1</b>.
        /// </summary>
        public int MinRowCount
        {
            get
            {
                return minRowCount;
            }
            set
            {
                minRowCount = value;
            }
        }

        /// <summary>
        /// Maximum number of (editable) rows. <b>Default value: 5</b>.
        /// </summary>
        public int MaxRowCount
        {
            get
            {
                return maxRowCount;
            }
            set
            {
                maxRowCount = value;
            }
        }

        /// <summary>
        /// Minimum number of (editable) columns. <b>Default value: 1</b>.
        /// </summary>
        public int MinColCount
        {
            get
            {
                return minColCount;
            }
            set
            {
                minColCount = value;
            }
        }

        /// <summary>
        /// Maximum number of (editable) columns. <b>Default value: 5</b>.
        /// </summary>
        public int MaxColCount
        {
            get
            {
                return maxColCount;
            }
            set
            {
                maxColCount = value;
            }
        }

        /// <summary>
        /// Number of columns, that are available for user editing.
        /// </summary>
        public int ColCount
        {
            get
            {
                return colCount;
            }
            set
            {
                colCount = value;
            }
        }

        /// <summary>
        /// List of items, that control edits in matrix form.
        /// </summary>
        protected System.Collections.IList InternalItems
        {
            get
            {
                return internalItems;
            }
            set
            {
                internalItems = value;
            }
        }

        #endregion

        #region Protected override methods

        /// <summary>
        /// Render controls and add them to the content. 
        /// Called after the <see cref="InternalItems"/> property have been created.
        /// </summary>
        protected virtual void CreateContentControls()
        {
            // start content table
            Content.Controls.Add(new LiteralControl(string.Format("<table id=\"{0}\" minrow={1} maxrow={2} mincol={3} maxcol={4} curcol={5} {6}>",
												  ClientID,
												  minRowCount,
												  maxRowCount,
												  minColCount,
												  maxColCount,
												  colCount,
                                                  ContentTableAttributes)));
            // calculate row and cell indexes
            // iterate all rows and cols, calling "CreateCell"
            int itemCount = internalItems.Count;
            // Items are consumed row by row: with colCount 2 and 3 items, row 0 takes items 0 and
            // 1, row 1 takes item 2, and every other cell gets null.
            int iteratorIndex = 0;
            // The full maxRowCount by maxColCount grid is always walked, so CreateCell sees every
            // position; returning null from it renders nothing for that cell.
            for (int rowIndex = 0; rowIndex < maxRowCount; rowIndex++)
            {
                for (int colIndex = 0; colIndex < maxColCount; colIndex++)
                {
                    Control cell;
                    if (colIndex < colCount && iteratorIndex < itemCount)
                    {
                        // add ok
                        cell = CreateCell(internalItems[iteratorIndex++], rowIndex, colIndex);
                    }
                    else
                    {
                        // add empty
                        cell = CreateCell(null, rowIndex, colIndex);
                    }
                    // A null cell is skipped so positions outside the editable columns produce no
                    // markup.
                    if (cell != null)
                    {
                        Content.Controls.Add(cell);
                    }
                }
            }

            // close tag
            Content.Controls.Add(new LiteralControl("</table>"));
        }

        /// <summary>
        /// Raises the Init event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        /// <seealso cref="Control.OnInit"/>
        protected override void OnInit(EventArgs e)
        {
            // call parent method
            base.OnInit(e);

            // Items are rebuilt only on postback and only when a derived class has already
            // assigned a list; on first load the list is left as the derived class set it.
            if (Utility.PageIsPostBack(Page) && InternalItems != null)
            {
                // Clearing before the loop keeps one entry per position that CreateItem accepts,
                // so repeated Init calls do not duplicate items.
                InternalItems.Clear();
                for (int rowIndex = 0; rowIndex < maxRowCount; rowIndex++)
                {
                    for (int colIndex = 0; colIndex < maxColCount; colIndex++)
                    {
                        // create new item and add it to list (if not null)
                        object newItem = CreateItem(rowIndex, colIndex);
                        // CreateItem returns null for positions that hold no item, and these are
                        // dropped, so the list stays dense and CreateContentControls can fill the
                        // grid in order.
                        if (newItem != null)
                        {
                            InternalItems.Add(newItem);
                        }
                    }
                }
            }


            // add javascript initializer marker
            this.Controls.Add(new LiteralControl(@"<script type='text/javascript' language='JavaScript'>AdHoc.MatrixEditorBaseControl.Init();</script>"));
        }

        /// <summary>
        /// Creates the child controls used by this IDataTokenEditor.
        /// </summary>
        protected override void CreateChildControls()
        {
            // call parent method
            base.CreateChildControls();

            // Content is only assigned here, so CreateContentControls (run from OnPreRender)
            // relies on child controls having been created by then.
            content = new PlaceHolder();
            this.Controls.Add(content);
        }

        /// <summary>
        /// Registers script channel on the client.
        /// </summary>
        protected override void RegisterClientScripts()
        {
            // register additional scripts
            base.RegisterClientScripts();
            Utility.RegisterResponseServerScript("MatrixEditorBaseControl");

        }

        /// <summary>
        /// Raises the PreRender event.
        /// </summary>
        /// <param name="e">An EventArgs that contains the event data.</param>
        /// <seealso cref="Control.OnPreRender"/>
        protected override void OnPreRender(EventArgs e)
        {
            // call parent method
            base.OnPreRender(e);

            // create content controls
            CreateContentControls();
        }

        #endregion

        #region Protected properties

        /// <summary>
        /// Place holder for content.
        /// </summary>
        protected PlaceHolder Content
        {
            get
            {
                return content;
            }
        }

        #endregion

        #region Protected abstract methods

        /// <summary>
        /// Create a control for real cell and remove all from real cells, that are
        /// not expected anymore (on cols list). Called from <see cref="CreateContentControls"/>.
        /// </summary>
        /// <param name="o">
        /// Object, that was the result of <see cref="CreateItem"/>. 
        /// If null - you should create "blank cell", if the passed <b>colIndex</b> is
        /// less than <see cref="ColCount"/>, otherwise - you have to return null from
        /// this method (in order nothing is rendered).
        /// </param>
        /// <param name="rowIndex">Row index, for which you should create a cell.</param>
        /// <param name="colIndex">Column index, for which you should create a cell.</param>
        /// <returns>Control or null.</returns>
        protected abstract Control CreateCell(object o, int rowIndex, int colIndex);

        /// <summary>
        /// Create a list item, that consists necessary info for rendering 
        /// (and corresponding control) or return null, if you don't expect an item
        /// for current col and row. Called from <see cref="OnInit"/>.
        /// </summary>
        /// <param name="rowIndex">Specifies what row calls this method. Begins from 0.</param>
        /// <param name="colIndex">Specifies what column calls this method. Begins from 0.</param>
        /// <returns>Item in any form, or null (if you don't expect an item for specified row and col).</returns>
        protected abstract object CreateItem(int rowIndex, int colIndex);

        #endregion
    }
}
