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
            <input type="text" id="card-number" />
            <asp:Label ID="lblExpiry" runat="server" Text="Expiry (MM / YY)" />
            <input type="text" id="expiry-month" />
            <input type="text" id="expiry-year" />
            <asp:Label ID="lblCVC" runat="server" Text="Security code" />
            <input type="text" id="security-code" />
        </div>
        <div id="dvPayButton" runat="server">
            <asp:Button ID="btnPayNow" runat="server" Text="Pay" UseSubmitBehavior="false" OnClientClick="return pay();" />
        </div>
    </div>
    <div id="payMessage" class="alert alert-danger" style="display:none"></div>
    <% var merchant = new SolsaRa.Merchant(); %>
    <script type="text/javascript" src="<%= merchant.GatewayHost %>/form/version/<%= merchant.Version %>/merchant/<%= merchant.MerchantId %>/session.js"></script>
    <script type="text/javascript" src="<%= ResolveUrl("~/js/Payment.js") %>"></script>
</asp:Content>
