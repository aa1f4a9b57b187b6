<%@ Page Language="C#" Inherits="SolsaRa.Check3DS" %>
<!DOCTYPE html>
<html>
<head><title>3-D Secure</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="btnContinuew" runat="server" Text="Continue" OnClick="btnContinuew_Click" />
    </form>
</body>
</html>
