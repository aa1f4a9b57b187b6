/*
 * Holds one online payment log record as plain settable properties with no attributes, so every
 * member takes part in serialization. Members fall into groups by the prefixes they carry as they
 * stand: Ar, Error, Order, Transaction, Txn, Sof, TDS and RR/Rr, plus request details such as
 * Browser and IpAddress. Money amounts are decimals, while most gateway dates and times stay as
 * strings.
 */
using System;

namespace SolsaRa.DTO_s
{
    public class PaymentLogDTO2
    {
        public string ArCardSecurityCodeError { get; set; }
        public string ArCommercialCardIndicator { get; set; }
        /// <summary>
        /// ArDate, ArTime, OrderCreationTime, TimeOfRecord and TxnAcquirerDate are strings, so they
        /// keep whatever format they arrive in and are not validated as dates.
        /// </summary>
        public string ArDate { get; set; }
        public string ArFinancialNetworkCode { get; set; }
        public string ArFinancialNetworkDate { get; set; }
        public string ArProcessingCode { get; set; }
        public string ArResponseCode { get; set; }
        public string ArStan { get; set; }
        public string ArTime { get; set; }
        public string ArTransactionIdentifier { get; set; }
        public string Browser { get; set; }
        public string CustomerID { get; set; }
        public string ErrorCause { get; set; }
        public string ErrorExplanation { get; set; }
        public string ErrorField { get; set; }
        public string ErrorResult { get; set; }
        public string ErrorSupportCode { get; set; }
        public string ErrorValidationType { get; set; }
        public string GatewayEntryPoint { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// IsActive is an int rather than a bool, so any flag value must be compared numerically.
        /// </summary>
        public int IsActive { get; set; }
        /// <summary>
        /// LastUpdatedDate and LastLocationId are nullable and may be left empty, whereas
        /// PaymentDate below is a non-nullable DateTime that always holds a value, its default if
        /// never assigned.
        /// </summary>
        public DateTime? LastUpdatedDate { get; set; }
        public string LastUpdatedUserId { get; set; }
        public int? LastLocationId { get; set; }
        public string Merchant { get; set; }
        public int OnlinePaymentLogID { get; set; }
        /// <summary>
        /// Order and transaction amounts are decimals, so a three-place value such as 10.204 is
        /// stored exactly instead of picking up binary rounding as a double would.
        /// </summary>
        public decimal OrderAmount { get; set; }
        public string OrderCreationTime { get; set; }
        public string OrderCurrency { get; set; }
        public string OrderId { get; set; }
        public string OrderStatus { get; set; }
        public decimal OrderTotalAuthorizedAmount { get; set; }
        public decimal OrderTotalCapturedAmount { get; set; }
        public decimal OrderTotalRefundedAmount { get; set; }
        public System.DateTime PaymentDate { get; set; }
        public string RRGatewayCode { get; set; }
        public string ResponseAcquirerCode { get; set; }
        public string ResponseAcquirerMessage { get; set; }
        public string ResponseCscAcquirerCode { get; set; }
        public string ResponseCscGatewayCode { get; set; }
        public string ResponseGatewayCode { get; set; }
        public string Result { get; set; }
        public string RrReviewDecision { get; set; }
        public string SofPCardBrand { get; set; }
        /// <summary>
        /// Expiry month and year are non-nullable ints, so a missing value shows as 0, not null.
        /// </summary>
        public int SofPCardExpiryMonth { get; set; }
        public int SofPCardExpiryYear { get; set; }
        public string SofPCardFundingMethod { get; set; }
        public string SofPCardIssuer { get; set; }
        public string SofPCardNumber { get; set; }
        public string SofPCardScheme { get; set; }
        public string SofType { get; set; }
        public string TDSAuthenticationStatus { get; set; }
        public string TDSAuthenticationToken { get; set; }
        public string TDSEnrollmentStatus { get; set; }
        public string TDSSecureId { get; set; }
        public string TDSXid { get; set; }
        public string TDS_acsEci { get; set; }
        public string TimeOfRecord { get; set; }
        public string Token { get; set; }
        public decimal TransactionAmount { get; set; }
        public string TransactionAuthorizationCode { get; set; }
        public string TransactionCurrency { get; set; }
        public string TransactionFrequency { get; set; }
        public string TransactionId { get; set; }
        public string TransactionReceipt { get; set; }
        public string TransactionSource { get; set; }
        public string TransactionTerminal { get; set; }
        public string TransactionType { get; set; }
        public string TxnAcquirerBatch { get; set; }
        public string TxnAcquirerDate { get; set; }
        public string TxnAcquirerId { get; set; }
        public string TxnAcquirerMerchantid { get; set; }
        public string TxnAcquirerTransactionid { get; set; }
        public string Version { get; set; }
        public string InvoiceNo { get; set; }
    }
}
