<%@ Control Language="C#" %>
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundField DataField="ProductID" HeaderText="ProductID" />
    <asp:BoundField DataField="ProductName" HeaderText="ProductName" />
    <asp:BoundField DataField="UnitPrice" HeaderText="UnitPrice" />
  </Columns>
</asp:GridView>
