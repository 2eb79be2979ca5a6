/*
 * Shows a grid of products, optionally filtered by a category number received over a web part
 * connection, in a colour chosen through a custom editor part. The connection calls
 * GetWPConnectedProviderInterface, whose callback ReceiveField stores the number and extends
 * SqlQuery. OnPreRender then runs that query and binds the rows to the grid found in the loaded
 * user control. CreateChildControls loads that control and colours the grid from the personalized
 * DisplayFontName, and Render outputs only the user control.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;

namespace ConnectTwoWebPart.EvledexStandardConConsumerWP
{
    [ToolboxItemAttribute(false)]
    public class EvledexStandardConConsumerWP : WebPart, IWebEditable
    {
        protected GridView NewDataGrid;
        protected UserControl userControl;

        /// <summary>
        /// Zero means no filter. It stays zero unless ReceiveField gets a non-null value.
        /// </summary>
        protected int selectedCatID;
        protected string SqlQuery = "Select ProductID,ProductName,UnitPrice from Products";
        private string displayFontName;

        [Personalizable]
        [WebBrowsable(false)]
        public string DisplayFontName
        {
            get { return displayFontName; }
            set { displayFontName = value; }
        }

        /// <summary>
        /// The connected provider is asked for its field value, and ReceiveField receives it
        /// through the callback.
        /// </summary>
        [ConnectionConsumer("Web Part Consumer")]
        public void GetWPConnectedProviderInterface(IWebPartField connectProvider)
        {
            connectProvider.GetFieldValue(new FieldCallback(ReceiveField));

        }
        public void ReceiveField(object objField)
        {
            if (objField != null)
            {
                // The value must be a boxed int, or the cast throws. For example, 5 sets
                // selectedCatID to 5 and adds the CategoryID condition, while 0 leaves the query
                // listing every product.
                selectedCatID = (int)objField;
                if (selectedCatID != 0)
                    SqlQuery = SqlQuery + " where CategoryID = @CategoryID";
            }

        }

        #region Life Cycle Methods

        protected override void OnPreRender(EventArgs e)
        {

            SqlConnection NorthwindConnection = new SqlConnection();
            SqlCommand productCommand = new SqlCommand(SqlQuery, NorthwindConnection);
            productCommand.CommandType = CommandType.Text;
            // The parameter is added only when selectedCatID is non-zero, which is the same case
            // in which ReceiveField put @CategoryID into the query text.
            if (selectedCatID != 0)
                productCommand.Parameters.AddWithValue("@CategoryID", selectedCatID);
            NorthwindConnection.ConnectionString = "Integrated Security=False;Initial Catalog=Northwind;Data Source=.;User ID=sa;Password=<password>";
            try
            {
                NorthwindConnection.Open();
                // DataBind reads the rows while the connection is open, so it must run before the
                // finally block closes the connection.
                NewDataGrid.DataSource = productCommand.ExecuteReader();
                NewDataGrid.DataBind();
            }
            finally
            {
                NorthwindConnection.Close();
                NorthwindConnection.Dispose();
                productCommand.Dispose();
            }
            Controls.Add(userControl);

        }
        protected override void CreateChildControls()
        {
            userControl = (UserControl)this.Page.LoadControl("/wpresources/EvledexStandardConConsumerUC.ascx");
            NewDataGrid = (GridView)userControl.FindControl("GridView1");

            Style fontStyle = new Style();
            fontStyle.ForeColor = Color.Black;

            // A null DisplayFontName, as before any edit, or the editor's "None" item falls
            // through to the default of black.
            switch (DisplayFontName)
            {
                case "Red": fontStyle.ForeColor = Color.Red;
                    break;
                case "Blue": fontStyle.ForeColor = Color.Blue;
                    break;
                case "Green": fontStyle.ForeColor = Color.Green;
                    break;
                default: fontStyle.ForeColor = Color.Black;
                    break;
            }

            NewDataGrid.ApplyStyle(fontStyle);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Makes sure userControl has been loaded before it is rendered.
            EnsureChildControls();
            userControl.RenderControl(writer);
        }
        #endregion


        EditorPartCollection IWebEditable.CreateEditorParts()
        {
            List<EditorPart> EPCollection = new List<EditorPart>();
            // The single editor part is given this web part's ID, so its own ID differs between
            // web parts on one page.
            EPCollection.Add(new EvledexStandardConEP(this.ID));
            return new EditorPartCollection(EPCollection);
        }

        object IWebEditable.WebBrowsableObject
        {
            get { return this; }
        }

    }
}
