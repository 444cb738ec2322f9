/*
 * Billing state returned by the API, mapped by data-contract serialization. The dates stay strings
 * exactly as received, with no parsing here, while the open-invoice flag and amount due arrive as
 * bool and decimal.
 */
using System.Runtime.Serialization;

namespace Pritenex.Internal
{
  [DataContract]
  class BillingInformation : IBillingInformation
  {
    [DataMemberAttribute(Name = "nextBillingDate")]
    public string NextBillingDate {set;get;}
    [DataMemberAttribute(Name = "trialExpirationDate")]
    public string TrialExpirationDate {set;get;}
    [DataMemberAttribute(Name = "accountStatus")]
    public string AccountStatus {set;get;}
    [DataMemberAttribute(Name = "hasOpenInvoices")]
    public bool HasOpenInvoices {set;get;}
    [DataMemberAttribute(Name = "totalAmountDue")]
    public decimal TotalAmountDue {set;get;}
    [DataMemberAttribute(Name = "purchaseExpirationDate")]
    public string PurchaseExpirationDate {set;get;}
  }
}
