<%@ Page Language="C#" MasterPageFile="~/MPGS.Master" Inherits="SolsaRa.TopUpConfirmation" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div id="dvPayment" runat="server">
        <div id="dvpayDetails" runat="server">
            <div id="dvOneTimeTopUpAmount" runat="server">
                <asp:Label ID="Label1" runat="server" Text="Top-up amount (KWD)" />
                <span id="amount"><%: Request.QueryString["Amount"] %></span>
            </div>
        </div>
        <div id="dvNewCard" runat="server">
            <asp:Label ID="Label2" runat="server" Text="Card number" />
            <input type="text" id="card-number" readonly="readonly" />
            <asp:Label ID="lblExpiry" runat="server" Text="Expiry (MM / YY)" />
            <input type="text" id="expiry-month" readonly="readonly" />
            <input type="text" id="expiry-year" readonly="readonly" />
            <asp:Label ID="lblCVC" runat="server" Text="Security code" />
            <input type="text" id="security-code" readonly="readonly" />
        </div>
        <div id="dvPayButton" runat="server">
            <asp:Button ID="btnPayNow" runat="server" Text="Pay" UseSubmitBehavior="false" OnClientClick="return false;" />
        </div>
    </div>
</asp:Content>
