<%@ Page Language="C#" MasterPageFile="~/MPGS.Master" Inherits="SolsaRa.Modules.AccountManagment.PaymentConfirmation" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <div id="dvPayment" runat="server">
        <div id="dvpayDetails" runat="server">
            <div id="dvOneTimeTopUpAmount" runat="server">
                <asp:Label ID="Label1" runat="server" Text="Amount (KWD)" />
                <span id="amount"><%: Request.QueryString["Amount"] %></span>
            </div>
            <asp:Panel ID="pnlFeeBreakdown" runat="server" Visible="false">
                <div>Entered amount: <asp:Label ID="lblEnteredAmount" runat="server" /> KWD</div>
                <div>Fee (<asp:Label ID="lblFeePercent" runat="server" /> %): <asp:Label ID="lblFeeAmount" runat="server" /> KWD</div>
                <div>Total: <asp:Label ID="lblTotalAmount" runat="server" /> KWD</div>
            </asp:Panel>
            <asp:HiddenField ID="hdEnteredAmount" runat="server" />
            <asp:HiddenField ID="hdChargedAmount" runat="server" />
            <asp:HiddenField ID="hdFeeApplied" runat="server" />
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
