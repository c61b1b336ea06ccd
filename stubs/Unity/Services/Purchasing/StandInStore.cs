// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid).
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The store behind UnityPurchasing (stand-in only). It knows no prices, so every product is
    /// listed at 0.00 USD. Nothing is ever paid: a purchase fails with PaymentDeclined.
    /// </summary>
    public static class StandInStore
    {
        sealed class Controller : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener listener;
            readonly ProductCollection collection;

            internal Controller(IStoreListener listener, ProductCollection collection)
            {
                this.listener = listener;
                this.collection = collection;
            }

            public ProductCollection products
            {
                get { return collection; }
            }

            public void InitiatePurchase(string productId)
            {
                Product product = collection.Find(productId);
                if (product == null)
                {
                    Product unknown = new Product(new ProductDefinition(productId), PriceOf());
                    EngineLoop.Post(() => listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
                    return;
                }
                EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
            }

            /// <summary>
            /// No purchase is ever pending.
            /// </summary>
            public void ConfirmPendingPurchase(Product product)
            {
            }

            public T GetExtension<T>() where T : IStoreExtension
            {
                if (this is T)
                    return (T)(object)this;
                return default(T);
            }

            /// <summary>
            /// There is never anything to restore.
            /// </summary>
            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                    EngineLoop.Post(() => callback(true));
            }
        }

        internal static void Initialize(IStoreListener listener, List<ProductDefinition> definitions)
        {
            if (definitions.Count == 0)
            {
                EngineLoop.Post(() => listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
                return;
            }
            Product[] products = new Product[definitions.Count];
            for (int i = 0; i < products.Length; i++)
                products[i] = new Product(definitions[i], PriceOf());
            Controller controller = new Controller(listener, new ProductCollection(products));
            EngineLoop.Post(() => listener.OnInitialized(controller, controller));
        }

        static ProductMetadata PriceOf()
        {
            decimal price = 0m;
            return new ProductMetadata(price.ToString("C", CultureInfo.GetCultureInfo("en-US")), "USD", price);
        }
    }
}
