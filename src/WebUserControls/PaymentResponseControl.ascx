<%@ Control Language="C#" Inherits="SolsaRa.PaymentResponseControl" %>
<%@ Register TagPrefix="uc" TagName="PaymentReceiptControl" Src="~/WebUserControls/PaymentReceiptControl.ascx" %>
<asp:Panel ID="pnlReceipt" runat="server">
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <asp:Panel ID="pnlReceiptCard" runat="server" Visible="false">
                <uc:PaymentReceiptControl ID="PaymentReceiptControl" runat="server" />
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Panel>
