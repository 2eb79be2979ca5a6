<%-- The host's part, and no more: Mono's System.Web has no WebPartManager, zones or personalization,
     so this page creates and connects the web parts as a WebPartManager would, keeps the consumer's
     personalised DisplayFontName in the session, and with ?edit=1 shows the consumer's editor parts
     in a panel that stands for the editor zone. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Import Namespace="ConnectTwoWebPart.EvledexStandardConProviderWP" %>
<%@ Import Namespace="ConnectTwoWebPart.EvledexStandardConConsumerWP" %>
<script runat="server">
    EvledexStandardConProviderWP provider = new EvledexStandardConProviderWP();
    EvledexStandardConConsumerWP consumer = new EvledexStandardConConsumerWP();
    EditorPartCollection editorParts;

    void Page_Init(object sender, EventArgs e)
    {
        provider.ID = "Provider";
        consumer.ID = "Consumer";
        consumer.DisplayFontName = (string)Session["DisplayFontName"];
        WebPartZone.Controls.Add(provider);
        WebPartZone.Controls.Add(consumer);
        if (Request.QueryString["edit"] != "1")
            return;
        EditorZone.Visible = true;
        editorParts = ((IWebEditable)consumer).CreateEditorParts();
        foreach (EditorPart part in editorParts)
        {
            // What an editor zone sets on each of its parts.
            typeof(EditorPart).GetField("webPartToEdit", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(part, consumer);
            typeof(EditorPart).GetField("zone", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(part, EditorZone);
            EditorParts.Controls.Add(part);
        }
    }

    // After the postback events and before the consumer's PreRender, as a WebPartManager connects.
    void Page_LoadComplete(object sender, EventArgs e)
    {
        consumer.GetWPConnectedProviderInterface(provider.GetWPConnectFieldProvider());
    }

    void Apply_Click(object sender, EventArgs e)
    {
        foreach (EditorPart part in editorParts)
            part.ApplyChanges();
        Session["DisplayFontName"] = consumer.DisplayFontName;
    }

    void Page_PreRender(object sender, EventArgs e)
    {
        if (editorParts != null)
            foreach (EditorPart part in editorParts)
                part.SyncChanges();
    }
</script>
<html>
<body>
<form runat="server">
<asp:PlaceHolder ID="WebPartZone" runat="server" />
<asp:Panel ID="EditorZone" runat="server" Visible="false">
<asp:PlaceHolder ID="EditorParts" runat="server" />
<asp:Button ID="Apply" runat="server" Text="Apply" OnClick="Apply_Click" />
</asp:Panel>
</form>
</body>
</html>
