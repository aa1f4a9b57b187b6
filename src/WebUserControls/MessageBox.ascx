<%@ Control Language="C#" Inherits="SolsaRa.WebUserControls.MessageBox" %>
<asp:Literal ID="ltMessage" runat="server" EnableViewState="false" />
