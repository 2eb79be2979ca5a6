/*
 * Provides the selected category number to connected web parts. CreateChildControls fills a
 * postback drop-down with categories from the database. Choosing one stores its value in
 * ViewState, and GetFieldValue hands that stored value to the consumer's callback. Schema
 * describes the value through the CategoryID property.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Data;

namespace ConnectTwoWebPart.EvledexStandardConProviderWP
{
    [ToolboxItemAttribute(false)]
    public class EvledexStandardConProviderWP : WebPart, IWebPartField
    {
        /// <summary>
        /// 0 means no category has been selected yet. The consumer treats 0 as "show all products".
        /// It is kept in ViewState, so a postback that does not come from the list keeps the choice.
        /// </summary>
        private int CatListVal
        {
            get { return (int?)ViewState["CatListVal"] ?? 0; }
            set { ViewState["CatListVal"] = value; }
        }
        private DropDownList CatList;
        UserControl userControl;

        public int CategoryID
        {
            get { return CatListVal; }
        }

        [ConnectionProvider("Web part Connection Provider")]
        public IWebPartField GetWPConnectFieldProvider()
        {

            return this;
        }

        public void GetFieldValue(FieldCallback callback)
        {
            // The callback is invoked at once with the value stored so far, which is 0 before any
            // selection.
            callback.Invoke(CatListVal);
        }


        public PropertyDescriptor Schema
        {
            get
            {
                // Looks up the CategoryID property by name, so renaming that property would make
                // Schema return null.
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this);
                return pdc["CategoryID"];
            }
        }

        protected override void CreateChildControls()
        {
            userControl = (UserControl)this.Page.LoadControl("/wpresources/EvledexStandardConProviderUC.ascx");
            CatList = (DropDownList)userControl.FindControl("DropDownList1");


            SqlConnection NorthwindConnection = new SqlConnection();

            SqlCommand categoryCommand = new SqlCommand("Select CategoryID,CategoryName from categories", NorthwindConnection);
            categoryCommand.CommandType = CommandType.Text;

            NorthwindConnection.ConnectionString = "Integrated Security=False;Initial Catalog=Northwind;Data Source=.;User ID=sa;Password=<password>";
            try
            {
                NorthwindConnection.Open();
                CatList.DataValueField = "CategoryID";
                CatList.DataTextField = "CategoryName";
                // AutoPostBack makes each new selection post back, so that SelectedIndexChanged
                // can fire.
                CatList.AutoPostBack = true;
                CatList.DataSource = categoryCommand.ExecuteReader();
                CatList.DataBind();
                CatList.SelectedIndexChanged += new EventHandler(CatList_SelectedIndexChanged);

                Controls.Add(userControl);
            }
            finally
            {
                // The connection is closed after DataBind has read all rows, and also if opening
                // or reading throws.
                NorthwindConnection.Close();
            }
        }
        void CatList_SelectedIndexChanged(object sender, EventArgs e)
        {

            // SelectedValue holds a CategoryID from the bound data; for example, "3" becomes 3.
            // int.Parse would throw on non-numeric text.
            CatListVal = int.Parse(CatList.SelectedValue);
        }


        protected override void Render(HtmlTextWriter writer)
        {
            EnsureChildControls();
            // Only the user control is written, not the base web part's own rendering.
            userControl.RenderControl(writer);
        }

    }
}
