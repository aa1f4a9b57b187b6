<%@ Control Language="C#" Inherits="SolsaRa.PaymentReceiptControl" %>
<asp:Literal ID="ltReceipt" runat="server" />
