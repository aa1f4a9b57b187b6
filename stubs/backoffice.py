#!/usr/bin/env python3
"""Stand-in for the back-office Web API that SolsaRa.ConsumeWebAPI.PaymentGateway calls.

Serves POST <PaymentWebAPIUrl>api/Payment/<call> with JSON bodies, on the address that web.config
names, and keeps its state in one SQLite database, made anew from backoffice-seed.sql at every
start: contacts and the customs details of each service request (invoice), prepayments and their
ACS status, the payment log BRALENEX_ONLINE_PAYMENT_MPGS (which the SQL Server stand-in serves to
PaymentDb) and the CRM invoice status.

usage: backoffice.py WEB_CONFIG SQLITE_DB
"""
import datetime
import json
import os
import re
import sqlite3
import sys
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


def moment(text):
    """A JSON date ("2026-12-18T10:00:00.1234567+03:00") as its local 'YYYY-MM-DD HH:MM:SS.fff'."""
    match = re.match(r"(\d{4}-\d\d-\d\d)T(\d\d:\d\d:\d\d)(\.\d+)?", text or "")
    return match and match.group(1) + " " + match.group(2) + (match.group(3) or ".000")[:4].ljust(4, "0")


def now():
    return datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S.%f")[:23]


def get_contact(db, body):
    row = db.execute("SELECT * FROM CONTACT WHERE CONTACT_ID = ?", (body.get("ContactId"),)).fetchone()
    if row is None:
        return None
    return {"ContactId": row["CONTACT_ID"], "Contact_FirstName": row["FIRST_NAME"], "Contact_LastName": row["LAST_NAME"],
            "Contact_Email": row["EMAIL"], "Contact_MobilePhone": row["MOBILE_PHONE"], "Contact_CivilID": row["CIVIL_ID"],
            "Contact_StateCode": row["STATE_CODE"], "IsIndividual": bool(row["IS_INDIVIDUAL"]),
            "AccountId": row["ACCOUNT_ID"], "Account_No": row["ACCOUNT_NO"]}


def get_custom_request_details(db, body):
    rows = db.execute("SELECT * FROM SERVICE_REQUEST WHERE SERVICE_REQUEST_ID = ?", (body.get("ServiceRequestID"),))
    return [{"DecNumber": r["DEC_NUMBER"], "ImporterName": r["IMPORTER_NAME"], "WaybillNo": r["WAYBILL_NO"]} for r in rows]


def add_prepayment(db, body):
    db.execute("INSERT INTO PREPAYMENT (ORDER_ID, TRANSACTION_ID, CUSTOMER_ID, PREPAYMENT_DATE, AMOUNT, INVOICE_NO, PAYMENT_RESULT, IS_ACTIVE)"
               " VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
               (body["ORDER_ID"], body["TRANSACTION_ID"], body["CUSTOMER_ID"], moment(body.get("PREPAYMENT_DATE")),
                body["AMOUNT"], body.get("INVOICE_NO"), body.get("PAYMENT_RESULT"), body.get("IS_ACTIVE")))
    return True


def update_acs_status(db, body):
    changed = db.execute("UPDATE PREPAYMENT SET ACS_GATEWAY_CODE = ?, ACS_SUMMARY_STATUS = ?, ACS_UPDATED_DATE = ?,"
                         " ERROR_RESULT = ?, ERROR_CAUSE = ?, ERROR_EXPLANATION = ? WHERE ORDER_ID = ? AND TRANSACTION_ID = ?",
                         (body.get("GatewayCode"), body.get("SummaryStatus"), now(), body.get("ErrorResult"),
                          body.get("ErrorCause"), body.get("ErrorExplanation"), body.get("OrderID"), body.get("TransactionID")))
    return changed.rowcount > 0


def add_payment(db, body):
    db.execute("INSERT INTO BRALENEX_ONLINE_PAYMENT_MPGS (ORDER_ID, TRANSACTION_ID, CUSTOMER_ID, INVOICE_NO, PAYMENT_DATE, RESULT,"
               " AMOUNT, TRANSACTION_AMOUNT, ORDER_CURRENCY, ORDER_STATUS, RESPONSE_GATEWAY_CODE, AUTHORIZATION_CODE, CARD_BRAND,"
               " CARD_NUMBER, CARD_EXPIRY_MONTH, CARD_EXPIRY_YEAR, TOKEN, ERROR_CAUSE, ERROR_EXPLANATION, LAST_UPDATED_USER_ID,"
               " LAST_UPDATED_DATE) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
               (body.get("OrderId"), body.get("TransactionId"), body.get("CustomerID"), body.get("InvoiceNo"),
                moment(body.get("PaymentDate")), body.get("Result"), body.get("OrderAmount"), body.get("TransactionAmount"),
                body.get("OrderCurrency"), body.get("OrderStatus"), body.get("ResponseGatewayCode"),
                body.get("TransactionAuthorizationCode"), body.get("SofPCardBrand"), body.get("SofPCardNumber"),
                body.get("SofPCardExpiryMonth"), body.get("SofPCardExpiryYear"), body.get("Token"), body.get("ErrorCause"),
                body.get("ErrorExplanation"), body.get("LastUpdatedUserId"), moment(body.get("LastUpdatedDate"))))
    return True


def update_crm_invoice_status(db, body):
    db.execute("INSERT INTO CRM_INVOICE_STATUS VALUES (?, ?, ?, ?, ?)",
               (body.get("InvoiceNo"), body.get("TransactionId"), body.get("State"), body.get("Status"), now()))
    return True


CALLS = {"GetContact": get_contact, "GetCustomRequestDetails": get_custom_request_details,
         "AddPrePayment2": add_prepayment, "UpdateProcessACSStatus": update_acs_status,
         "AddPayment2": add_payment, "UpdateCrmInvoiceStatus": update_crm_invoice_status}


class WebApi(BaseHTTPRequestHandler):
    def do_POST(self):
        call = CALLS.get(self.path.rsplit("/", 1)[-1])
        if call is None or not self.path.startswith(PREFIX):
            self.send_error(404)
            return
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"null")
        with sqlite3.connect(DATABASE) as db:
            db.row_factory = sqlite3.Row
            reply = json.dumps(call(db, body)).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(reply)))
        self.end_headers()
        self.wfile.write(reply)


if __name__ == "__main__":
    config, DATABASE = sys.argv[1], sys.argv[2]
    address = urllib.parse.urlparse(ET.parse(config).find("appSettings/add[@key='PaymentWebAPIUrl']").get("value"))
    PREFIX = address.path + "api/Payment/"
    if os.path.exists(DATABASE):
        os.remove(DATABASE)
    with sqlite3.connect(DATABASE) as db, open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "backoffice-seed.sql")) as seed:
        db.executescript(seed.read())
    ThreadingHTTPServer((address.hostname, address.port), WebApi).serve_forever()
