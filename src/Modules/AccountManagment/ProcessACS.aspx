<%@ Page Language="C#" Inherits="SolsaRa.ProcessACS" %>
<!DOCTYPE html>
<html>
<head><title>Processing payment</title></head>
<body>
    <form id="form1" runat="server">
        <div style="text-align:center;"><h1>Please wait...</h1></div>
    </form>
</body>
</html>
