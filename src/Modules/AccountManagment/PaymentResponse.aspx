<%@ Page Language="C#" MasterPageFile="~/MPGS.Master" Inherits="SolsaRa.PaymentResponse" %>
<%@ Register TagPrefix="uc" TagName="PaymentResponseControl" Src="~/WebUserControls/PaymentResponseControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <uc:PaymentResponseControl ID="PaymentControl" runat="server" />
            <asp:Button runat="server" Text="Print" OnClick="btnPrint_Click" OnClientClick="window.open('PaymentReceipt.aspx'); return false;" />
            <asp:Button runat="server" Text="Cancel" OnClick="btnCancel_Click" />
        </ContentTemplate>
    </asp:UpdatePanel>
</asp:Content>
