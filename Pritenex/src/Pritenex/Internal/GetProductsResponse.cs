/*
 * Wraps the products of a products reply. The serializer fills a protected Product list from the
 * products key, and callers see it through Products as IProduct items.
 */
namespace Pritenex.Internal
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    [DataContract]
    internal class GetProductsResponse : BaseResponse, IProducts
    {
        private ParentChildList<IProduct, Product> _products;

        public GetProductsResponse()
        {
            Init();
        }

        [IgnoreDataMember]
        public IList<IProduct> Products
        {
            get { return _products.Parent; }
        }

        [DataMember(Name = "products")]
        protected IList<Product> ProductSerializable
        {
            get { return _products.Child; }
            set { _products.Child = value; }
        }

        private void Init()
        {
            _products = new ParentChildList<IProduct, Product>();
        }

        /// <summary>
        /// Init runs here because the serializer skips the constructor, and ProductSerializable
        /// needs _products to be non-null.
        /// </summary>
        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            Init();
        }
    }
}
