/*
 * Renders a payment receipt as HTML into a Literal, using a DataTable kept in session under
 * "Receipt". Page_Load hands the table to RenderReceiptHtml. That method emits inline styles and a
 * header, then one table row per known field via AppendRow, which skips absent or blank fields and
 * HTML-encodes what it writes.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI.WebControls;

namespace SolsaRa
{
    public class PaymentReceiptControl : System.Web.UI.UserControl
    {
        protected Literal ltReceipt;

        protected void Page_Load(object sender, EventArgs e)
        {
            // With nothing in session, the literal keeps whatever its markup gives it; a session
            // value that is not a DataTable fails the cast.
            if (Session["Receipt"] != null)
            {
                RenderReceiptHtml((DataTable)Session["Receipt"]);
            }
        }

        private void RenderReceiptHtml(DataTable dt)
        {
            // A null or empty table shows an info message instead of an empty card.
            if (dt == null || dt.Rows.Count == 0)
            {
                ltReceipt.Text = "<div class='alert alert-info'>No receipt data available.</div>";
                return;
            }

            // Only the first row is rendered; any further rows are ignored.
            DataRow r = dt.Rows[0];
            StringBuilder sb = new StringBuilder();
            // The styles are emitted with every render, so the card carries its own look wherever
            // the control is placed.
            sb.Append("<style>");
            sb.Append(".receipt-card{border:1px solid #ddd;border-radius:6px;padding:20px;background:#fff;font-family:Arial,Helvetica,sans-serif;max-width:900px;margin:10px auto;}");
            sb.Append(".receipt-header{border-bottom:2px solid #2c7;padding-bottom:10px;margin-bottom:15px;}");
            sb.Append(".receipt-header h3{margin:0;color:#2c7;}");
            sb.Append(".receipt-table{width:100%;border-collapse:collapse;margin-top:10px;}");
            sb.Append(".receipt-table td{padding:8px 12px;border-bottom:1px solid #eee;vertical-align:top;}");
            sb.Append(".receipt-table td.label{font-weight:bold;color:#555;width:35%;background:#fafafa;}");
            sb.Append(".receipt-status{display:inline-block;padding:4px 12px;border-radius:4px;background:#2c7;color:#fff;font-weight:bold;}");
            sb.Append("</style>");
            sb.Append("<div class='receipt-card'>");
            // The "Captured" badge is fixed text and is not read from the data.
            sb.Append("<div class='receipt-header'><h3>Payment Receipt <span class='receipt-status'>Captured</span></h3></div>");
            sb.Append("<table class='receipt-table'>");

            // Rows appear in this order; each call pairs the label shown with the DataTable column
            // it reads.
            AppendRow(sb, dt, r, "Date",           "Date");
            AppendRow(sb, dt, r, "Order Number",   "OrderNumber");
            AppendRow(sb, dt, r, "Invoice No",     "InvoiceNo");
            AppendRow(sb, dt, r, "Customer Number","CustomerNumber");
            AppendRow(sb, dt, r, "First Name",     "FirstName");
            AppendRow(sb, dt, r, "Last Name",      "LastName");
            AppendRow(sb, dt, r, "Email",          "Email");
            AppendRow(sb, dt, r, "Address",        "Address1");
            AppendRow(sb, dt, r, "City",           "City");
            AppendRow(sb, dt, r, "State",          "State");
            AppendRow(sb, dt, r, "Postal Code",    "PostalCode");
            AppendRow(sb, dt, r, "Country",        "Country");
            // The currency is fixed in the label; the value is printed as stored, without number
            // formatting.
            AppendRow(sb, dt, r, "Amount (KWD)",   "Amount");
            AppendRow(sb, dt, r, "Card Type",      "CardType");
            AppendRow(sb, dt, r, "Card Number",    "CardNumber");
            AppendRow(sb, dt, r, "Card Validity",  "CardValidity");
            AppendRow(sb, dt, r, "Auth Code",      "AuthCode");
            AppendRow(sb, dt, r, "Declaration No", "DeclarationNumber");
            AppendRow(sb, dt, r, "Importer",       "Importer");
            AppendRow(sb, dt, r, "Waybill No",     "WaybillNo");

            sb.Append("</table></div>");
            ltReceipt.Text = sb.ToString();
        }

        private static void AppendRow(StringBuilder sb, DataTable dt, DataRow r, string label, string column)
        {
            // Absent columns are skipped, so tables with fewer columns still render.
            if (!dt.Columns.Contains(column)) return;
            // A DBNull cell converts to an empty string and is then skipped by the check below.
            string v = r[column] == null ? "" : r[column].ToString();
            if (string.IsNullOrWhiteSpace(v)) return;
            // Both label and value are HTML-encoded, so markup characters in stored data print as
            // text.
            sb.Append("<tr><td class='label'>").Append(HttpUtility.HtmlEncode(label))
              .Append("</td><td>").Append(HttpUtility.HtmlEncode(v)).Append("</td></tr>");
        }
    }
}
