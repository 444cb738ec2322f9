/*
 * Declares billing history as a list of invoice summaries, each with an ID, number, date, amount,
 * balance and status.
 */
using System;
using System.Collections.Generic;

namespace Pritenex
{
    public interface IInvoiceSummary
    {
        string Id { get; }
		string InvoiceNumber { get; }
        DateTime InvoiceDate { get; }
        decimal Amount { get; }
        decimal Balance { get; }
        string Status { get; }
    }

    public interface IBillingHistory
    {
        IList<IInvoiceSummary> Invoices { get; }
    }
}
