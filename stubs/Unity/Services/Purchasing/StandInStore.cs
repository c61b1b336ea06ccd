// Stand-in for Unity IAP (UnityEngine.Purchasing): the store offers the products asked for and answers every purchase as failed (unpaid), unless a test has called StandInStore.CompleteNextPurchase.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine.Purchasing
{
    /// <summary>
    /// The store behind UnityPurchasing (stand-in only). It knows no prices, so every product is
    /// listed at 0.00 USD. Nothing is ever paid: a purchase fails with PaymentDeclined, unless a
    /// test has queued a paid purchase with CompleteNextPurchase.
    /// </summary>
    public static class StandInStore
    {
        sealed class PaidPurchase
        {
            internal string transactionId;
            internal string purchaseJson;
            internal string signature;
        }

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
                if (pending != null)
                {
                    EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending));
                    return;
                }
                if (paidPurchases.Count == 0)
                {
                    EngineLoop.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
                    return;
                }
                PaidPurchase paid = paidPurchases.Dequeue();
                product.transactionID = paid.transactionId;
                product.receipt = Receipt(paid);
                pending = product;
                EngineLoop.Post(() =>
                {
                    if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                        Confirm(product);
                });
            }

            public void ConfirmPendingPurchase(Product product)
            {
                Confirm(product);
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

        static readonly JsonSerializerOptions jsonText = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        static readonly Queue<PaidPurchase> paidPurchases = new Queue<PaidPurchase>();
        static Product pending;

        /// <summary>
        /// For tests only: the next purchase started is paid. Its product gets this transaction
        /// id and a Google Play receipt whose payload holds purchaseJson and signature.
        /// </summary>
        public static void CompleteNextPurchase(string transactionId, string purchaseJson, string signature)
        {
            paidPurchases.Enqueue(new PaidPurchase { transactionId = transactionId, purchaseJson = purchaseJson, signature = signature });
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

        static void Confirm(Product product)
        {
            if (product != null && pending != null && pending.definition.storeSpecificId == product.definition.storeSpecificId)
                pending = null;
        }

        static ProductMetadata PriceOf()
        {
            decimal price = 0m;
            return new ProductMetadata(price.ToString("C", CultureInfo.GetCultureInfo("en-US")), "USD", price);
        }

        static string Receipt(PaidPurchase paid)
        {
            string payload = "{\"json\":" + JsonSerializer.Serialize(paid.purchaseJson ?? string.Empty, jsonText)
                + ",\"signature\":" + JsonSerializer.Serialize(paid.signature ?? string.Empty, jsonText) + "}";
            return "{\"Store\":\"GooglePlay\",\"TransactionID\":" + JsonSerializer.Serialize(paid.transactionId ?? string.Empty, jsonText)
                + ",\"Payload\":" + JsonSerializer.Serialize(payload, jsonText) + "}";
        }
    }
}
