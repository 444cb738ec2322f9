using Pritenex.Internal;
using System;
using System.Collections.Generic;

namespace Pritenex
{
    #region IProduct

    /// <summary>
    /// A purchasable product together with its promotion and discount terms.
    /// </summary>
    public interface IProduct
    {
        long PromotionId { get; }
        string Name { get; }
        string Code { get; }
        /// <summary>
        /// Period and PeriodUnits are both integers; how they combine is set by the service.
        /// </summary>
        int Period { get; }
        int PeriodUnits { get; }
        decimal Price { get; }
        string Currency { get; }
        /// <summary>
        /// The discount fields are nullable; null means the product has no discount of that kind.
        /// </summary>
        int? DiscountAmount { get; }
        decimal? DiscountPercent { get; }
        int? DiscountTime { get; }
        string DiscountCode { get; }
        // Web Enter, Web Exit
        string EnterCopy { get; }
        string ExitCopy { get; }
        DateTime? UpdateDate { get; }
    }

    public interface IProducts
    {
        IList<IProduct> Products { get; }
    }

    #endregion

    #region ICreditCard

    /// <summary>
    /// Card details stored on the account. Expiry year and month are strings, not numbers.
    /// </summary>
    public interface ICreditCard
    {
        // Visa, MC
        string Type { get; }
        string Number { get; }

        string ExpYear { get; }

        string ExpMonth { get; }

        string FirstName { get; }

        string LastName { get; }

        string BillingAddress { get; }

        string City { get; }

        string State { get; }

        string PostalCode { get; }

        string CountryCode { get; }
    }
    #endregion

    /// <summary>
    /// Billing state of the account. The dates are strings as the service sends them.
    /// </summary>
    public interface IBillingInformation
    {
        /// <summary>
        /// Gets the next billing date.
        /// </summary>
        /// <value>The next billing date. This value is UTC time.</value>
        string NextBillingDate { get; }

        /// <summary>
        /// Gets the trial expiration date.
        /// </summary>
        /// <value>The trial expiration date. This value is UTC time.</value>
        string TrialExpirationDate { get; }

        /// <summary>
        /// Gets the account status.
        /// </summary>
        /// <value>The account status.</value>
        string AccountStatus { get; }
        /// <summary>
        /// Reports whether any invoice is still open; the amount owed is in TotalAmountDue.
        /// </summary>
        bool HasOpenInvoices { get; }
        decimal TotalAmountDue { get; }
        string PurchaseExpirationDate { get; }
    }
}
