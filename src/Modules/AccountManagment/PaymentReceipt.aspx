<%@ Page Language="C#" Inherits="SolsaRa.PaymentReceipt" %>
<%@ Register TagPrefix="uc" TagName="PaymentReceiptControl" Src="~/WebUserControls/PaymentReceiptControl.ascx" %>
<!DOCTYPE html>
<html>
<head><title>Payment receipt</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <uc:PaymentReceiptControl ID="PaymentReceiptControl" runat="server" />
        <input type="button" value="Print" onclick="window.print();" />
    </form>
</body>
</html>
