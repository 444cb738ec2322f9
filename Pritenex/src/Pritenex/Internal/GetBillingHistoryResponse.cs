/*
 * Wraps the invoices of a billing history reply. The JSON invoices array goes through a protected
 * property as concrete InvoiceSummary objects, and callers read it through Invoices as
 * IInvoiceSummary.
 */
namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GetBillingHistoryResponse : BaseResponse, IBillingHistory
    {
        private ParentChildList<IInvoiceSummary, InvoiceSummary> _invoices;

        public GetBillingHistoryResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IInvoiceSummary> Invoices
        {
            get { return _invoices.Parent; }
        }

        [DataMember(Name = "invoices")]
        protected IList<InvoiceSummary> InvoicesSerializable
        {
            get { return _invoices.Child; }
            set { _invoices.Child = value; }
        }

        private void Init()
        {
            _invoices = new ParentChildList<IInvoiceSummary, InvoiceSummary>();
        }

        /// <summary>
        /// Deserialization skips the constructor, so Init must run here first, or the invoices
        /// setter would write through a null field.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
