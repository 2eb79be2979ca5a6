/*
 * Editor part that lets a user pick the consumer web part's grid colour. It fills a drop-down in a
 * loaded user control with colour names. SyncChanges copies the web part's DisplayFontName into
 * the list, and ApplyChanges copies the chosen value back to the web part.
 */
using System.ComponentModel;
using System.Security.Permissions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace ConnectTwoWebPart
{
    class EvledexStandardConEP : EditorPart
    {
        DropDownList ddlDisplayFont;
        UserControl userControlToolPart;

        public EvledexStandardConEP(string webPartID)
        {

            // Prefixing the web part ID keeps each editor part's ID unique to its web part.
            ID = "EvledexStandardConConsumerWP" + webPartID;
            Title = "Select Font Color";
            Description = "Select Font Color for Products";

        }
        protected override void CreateChildControls()
        {
            userControlToolPart = (UserControl)this.Page.LoadControl("/wpresources/EvledexStandardConEPUC.ascx");
            ddlDisplayFont = (DropDownList)userControlToolPart.FindControl("DropDownList1");
            ddlDisplayFont.Items.Add("Red");
            ddlDisplayFont.Items.Add("Blue");
            ddlDisplayFont.Items.Add("Green");
            // "None" has no case in the consumer's colour switch, so it produces black.
            ddlDisplayFont.Items.Add("None");
            Controls.Add(userControlToolPart);
        }
        public override bool ApplyChanges()
        {
            EnsureChildControls();

            // The value is written only when the edited part is the consumer type, and true is
            // returned either way.
            EvledexStandardConConsumerWP.EvledexStandardConConsumerWP wpToEdit = WebPartToEdit as EvledexStandardConConsumerWP.EvledexStandardConConsumerWP;
            if (wpToEdit != null)
            {
                wpToEdit.DisplayFontName = ddlDisplayFont.SelectedValue;
            }

            return true;

        }
        public override void SyncChanges()
        {
            EnsureChildControls();

            EvledexStandardConConsumerWP.EvledexStandardConConsumerWP wpToEdit = WebPartToEdit as EvledexStandardConConsumerWP.EvledexStandardConConsumerWP;
            if (wpToEdit != null)
            {
                ddlDisplayFont.SelectedValue = wpToEdit.DisplayFontName;
            }

        }
    }
}
