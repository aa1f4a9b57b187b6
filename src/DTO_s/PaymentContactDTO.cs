/*
 * Carries a contact and its account and company data in one flat object. Most members are marked
 * JsonIgnore and IgnoreDataMember, so both Json.NET and data-contract serialization skip them.
 * Only ContactId, first and last name, mobile phone, email, IsIndividual, civil ID, state code and
 * AccountId are written or read. Ignored members can still be set and read in code, but they never
 * cross a serialized boundary.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace SolsaRa.DTO_s
{
    public class PaymentContactDTO
    {
        /// <summary>
        /// ContactId and AccountId are non-nullable Guids, so a value absent from incoming JSON
        /// leaves the type's default instead of null.
        /// </summary>
        public System.Guid ContactId { get; set; }
        /// <summary>
        /// Each attribute pair hides the property that follows it from both serializers, so
        /// deserializing a payload never fills it even when the JSON carries a matching name.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string Contact_Salutation { get; set; }
        public string Contact_FirstName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_MiddleName { get; set; }
        public string Contact_LastName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_ArabicNameFirst { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_ArabicNameMiddle { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_ArabicNameLast { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_JobTitle { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_ArabicJobTitle { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_PositionLevel { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_StillInJob { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_BusinessPhone { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_HomePhone { get; set; }
        /// <summary>
        /// Mobile phone and email are serialized, while business phone, home phone and fax around
        /// them are not, so only these two contact channels appear in JSON.
        /// </summary>
        public string Contact_MobilePhone { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_Fax { get; set; }
        public string Contact_Email { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_AddressName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_ZIP_PostalCode { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_Country { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_AdditionalInfo { get; set; }
        /// <summary>
        /// IsPrimaryContact is a non-nullable bool that is never deserialized, so it reads false
        /// unless code assigns it.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public bool IsPrimaryContact { get; set; }
        /// <summary>
        /// IsIndividual, unlike IsPrimaryContact, is serialized, so its value does appear in JSON
        /// output and is read back from it.
        /// </summary>
        public bool IsIndividual { get; set; }
        public string Contact_CivilID { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_AddressGovernorate { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Contact_AddressArea { get; set; }
        /// <summary>
        /// The state code is serialized while the governorate and area address parts above it are
        /// not.
        /// </summary>
        public string Contact_StateCode { get; set; }
        public System.Guid AccountId { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Name { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string ArabicCompanyName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string Account_No { get; set; }
        /// <summary>
        /// Authentication_Code is kept out of both serializers, so it does not appear in any JSON
        /// or data-contract output of this object.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string Authentication_Code { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyEmail { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyMainPhone { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyOtherPhone { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyFax { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyWebsite { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AccountStatus { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyType { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AccountType { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyAddressName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyAddressCity { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyPOBoxNo { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyPostalCode { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyAdditionalInfo { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AuthorizedContactId { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AuthorizedContactName { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AccountTypeCode { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string AccountStatusCode { get; set; }
        /// <summary>
        /// TotalBalance is text, not a number, so any arithmetic on it must parse it first.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public string TotalBalance { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CurrencyCode { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyTypeCode { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyAddressGovernorate { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyAddressArea { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CompanyERPNo { get; set; }
        /// <summary>
        /// CustomerClass and bls_permitservicerequestID are ints kept out of serialization, so they
        /// stay 0 unless code sets them.
        /// </summary>
        [JsonIgnore, IgnoreDataMember]
        public int CustomerClass { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string CommercialRegNo { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public string bls_permitservicerequest { get; set; }
        [JsonIgnore, IgnoreDataMember]
        public int bls_permitservicerequestID { get; set; }
    }
}
