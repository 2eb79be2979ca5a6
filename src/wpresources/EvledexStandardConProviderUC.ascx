<%@ Control Language="C#" %>
<asp:DropDownList ID="DropDownList1" runat="server" />
