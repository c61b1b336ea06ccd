/*
 * Drives in-app purchases through Unity IAP and acts as its store listener. Initialize gathers
 * product ids from the meta ruleset's store rules and from SKUs added at runtime, and Unity IAP
 * then answers through OnInitialized or OnInitializeFailed, both of which hand a price map to
 * GameMaster. BeginPurchase stores the purchase id and type in PlayerPrefs, locks the shop UI and
 * asks the store to buy. ProcessPurchase records the product, builds a receipt and sends it to a
 * web request chosen by the stored type, leaving the store transaction pending.
 * ConfirmPendingPurchase closes that transaction, unlocks the UI, logs revenue on success and
 * clears the recorded product, which is what allows the next purchase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using Facebook.Unity;
using I2.Loc;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Dalvodor.Siege.Game
{
	public class IAPManager : IStoreListener
	{
		/// <summary>
		/// SKUs added at runtime through AddNewSKU; the list is static, so each later Initialize
		/// registers them again alongside the ruleset products.
		/// </summary>
		private static List<string> skusList = new List<string> ();
		/// <summary>
		/// Callbacks waiting per SKU for the next successful initialization; OnInitialized runs
		/// them and then removes their entries.
		/// </summary>
		private static Dictionary<string, List<Action>> WhenNewSKUReady = new Dictionary<string, List<System.Action>> ();

		private IStoreController _controller;
		private IExtensionProvider _extensions;

		/// <summary>
		/// Product whose receipt is being handled; it is set in ProcessPurchase and cleared only at
		/// the end of ConfirmPendingPurchase, and while it is non-null new purchases are refused.
		/// </summary>
		private Product currentlyPurchasingProduct = null;
		/// <summary>
		/// True only after OnInitialized has finished and until the next Initialize or failure;
		/// BeginPurchase shows an alert instead of buying while it is false.
		/// </summary>
		private bool iapInitialized;

		/// <summary>
		/// Offer UI handed to the offer web request for OFFER purchases and cleared right after
		/// that request is sent.
		/// </summary>
		public SpecialOfferUI pendingOfferSource { get; set; }

		/// <summary>
		/// Kept in PlayerPrefs rather than a field, so the value persists between app sessions; it
		/// reads as an empty string when never set.
		/// </summary>
		public static string currentPurchaseId {
			get {
				return PlayerPrefs.GetString ("iap:currentPurchaseId", string.Empty);
			}
			set {
				PlayerPrefs.SetString ("iap:currentPurchaseId", value);
			}
		}
		/// <summary>
		/// Read when an OFFER purchase is sent and reset to empty afterwards; nothing in this class
		/// writes any other value.
		/// </summary>
		public static string currentPurchaseTrack {
			get {
				return PlayerPrefs.GetString ("iap:currentPurchaseTrack", string.Empty);
			}
			set {
				PlayerPrefs.SetString ("iap:currentPurchaseTrack", value);
			}
		}
		/// <summary>
		/// Selects the web request in ProcessPendingPurchase; GEMS, TIERBUNDLE and OFFER are
		/// handled, and any other value is confirmed as failed.
		/// </summary>
		public static string currentPurchaseType {
			get {
				return PlayerPrefs.GetString ("iap:currentPurchaseType", string.Empty);
			}
			set {
				PlayerPrefs.SetString ("iap:currentPurchaseType", value);
			}
		}

		/// <summary>
		/// Rebuilds the whole product catalogue and restarts Unity IAP initialization;
		/// iapInitialized stays false until a listener callback arrives.
		/// </summary>
		public void Initialize (MetaRuleset rules)
		{
			iapInitialized = false;

			var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

			// Keyed by product id so duplicates across the four sources are added once, each as
			// consumable; for example, a gem id also listed in CommonOfferSKUs is registered a
			// single time.
			Dictionary<string, ProductType> productsToAdd = new Dictionary<string, ProductType> ();

			foreach (IapRule iap in rules.StoreRules.GemItems) {
				if (!string.IsNullOrEmpty (iap.IAPId) && !productsToAdd.ContainsKey (iap.IAPId)) {
					productsToAdd.Add (iap.IAPId, ProductType.Consumable);
				}
			}
			foreach (TierBundleRuleV2 iap in rules.StoreRules.TierBundleItemsV2) {
				if (string.IsNullOrEmpty (iap.BundleStoreId))
					continue;
				if (!string.IsNullOrEmpty (iap.BundleStoreId) && !productsToAdd.ContainsKey (iap.BundleStoreId)) {
					productsToAdd.Add (iap.BundleStoreId, ProductType.Consumable);
				}
			}
			foreach (string iap in rules.StoreRules.CommonOfferSKUs) {
				if (!string.IsNullOrEmpty (iap) && !productsToAdd.ContainsKey (iap)) {
					productsToAdd.Add (iap, ProductType.Consumable);
				}
			}
			foreach (string iap in skusList) {
				if (!productsToAdd.ContainsKey (iap)) {
					productsToAdd.Add (iap, ProductType.Consumable);
				}
			}
			foreach (KeyValuePair<string, ProductType> thing in productsToAdd) {
				builder.AddProduct (thing.Key, thing.Value);
			}

			DoWebTrace ("IAP Start Initialize", "Initializing UnityPurchasing");
			// Asynchronous: the outcome arrives later through OnInitialized or OnInitializeFailed
			// on this instance.
			UnityPurchasing.Initialize (this, builder);
		}

		/// <summary>
		/// If GameMaster already holds a price for the SKU it counts as available and whenReady
		/// runs at once; otherwise the callback is queued, the SKU recorded, and the whole
		/// catalogue initialized again so the store learns the new SKU.
		/// </summary>
		public static void AddNewSKU (string sku, Action whenReady = null)
		{
			if (GameMaster.instance.gemStorePrices.ContainsKey (sku)) {
				if (whenReady != null)
					whenReady ();

				return;
			}

			if (!WhenNewSKUReady.ContainsKey (sku))
				WhenNewSKUReady.Add (sku, new List<Action> ());
			// A null whenReady is still queued; OnInitialized skips null entries when it runs the
			// list.
			WhenNewSKUReady [sku].Add (whenReady);

			if (!skusList.Contains (sku)) {
				skusList.Add (sku);
			}
			GameMaster.instance.iapManager.Initialize (GameMaster.instance.MetaRuleset);
		}

		//IStoreListener
		public void OnInitialized (IStoreController controller, IExtensionProvider extensions)
		{
			// The controller and extensions are kept for later purchases and restores; the price
			// map is keyed by store-specific id and holds the localized price string.
			_controller = controller;
			_extensions = extensions;
			Dictionary<string, string> localizedPrices = new Dictionary<string, string> ();
			string prices = string.Empty;
			foreach (var p in controller.products.all) {
				localizedPrices [p.definition.storeSpecificId] = p.metadata.localizedPriceString;
				// Each product in the catalogue is confirmed with the store here, closing any
				// purchase the store still reports as pending for it.
				_controller.ConfirmPendingPurchase (p);
				prices += "product ID: " + p.definition.storeSpecificId;
				prices += "\nLocalPriceString: [" + p.metadata.localizedPriceString + "]";
				prices += "\nLocalPrice: " + p.metadata.localizedPrice;
				prices += "\n------------------------\n";
			}

			DoWebTrace ("IAP Initialized", prices);
			GameMaster.instance.IAPsInitialized (localizedPrices);

			// Keys are collected first and removed after the loop, because a Dictionary cannot be
			// changed while it is being enumerated.
			List<string> newskustodelete = new List<string> ();
			foreach (string sku in WhenNewSKUReady.Keys) {
				// Only non-null lists are run and removed; callbacks inside a list run in the
				// order they were queued.
				if (WhenNewSKUReady [sku] != null) {
					foreach (var a in WhenNewSKUReady[sku]) {
						if (a != null)
							a ();
					}
					newskustodelete.Add (sku);
				}
			}
			foreach (string sku in newskustodelete) {
				WhenNewSKUReady.Remove (sku);
			}

			iapInitialized = true;
		}

		public void OnInitializeFailed (InitializationFailureReason error)
		{
			// GameMaster still receives an empty price map so it can carry on, and queued SKU
			// callbacks stay queued for a later successful initialization.
			DoWebTrace ("IAP Initialize FAIL", "UnityPurchasing Initialize FAILED " + error);
			if (GameMaster.instance) {
				GameMaster.instance.IAPsInitialized (new Dictionary<string, string> ());
			}
			iapInitialized = false;
		}

		/// starts a purchase
		/// note: give uniqueId
		/// one purchase at a time
		public void BeginPurchase (string productId, string type, string uniqueId)
		{
			// Does nothing at all while the app is closing.
			if (GameMaster.instance != null && GameMaster.instance.appIsClosing)
				return;
			if (!iapInitialized) {
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Purchasing Not Available"), ScriptLocalization.Get ("Ok"), () => {
				});
				return;
			}

			DoWebTrace ("IAP StartPurchase", "Starting purchase " + productId);

			// One purchase at a time: while a product awaits confirmation, a new purchase is
			// refused with an alert.
			if (OutstandingPurchaseExists ()) {
				DoWebTrace ("IAP StartPurchase FAIL", "Starting purchase error: Existing Purchase Pending");

				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Existing Purchase Pending"), ScriptLocalization.Get ("Ok"), () => {
				});
				return;
			}

			// Set custom data that lets us correlate this purchase with a metrics-tracked opportunity
			currentPurchaseId = uniqueId;
			currentPurchaseType = type;

			// The UI is locked before the store call; OnPurchaseFailed or ConfirmPendingPurchase
			// unlocks it again.
			NetworkIssueDisplay.instance.ShowWaitingDisplay ();
			ShopUI.instance.SetGemButtonsInteractable (false);
			ButtonLimiter.DisableServerButtons (string.Empty);
			// Asynchronous: the store answers with ProcessPurchase or OnPurchaseFailed.
			_controller.InitiatePurchase (productId);
		}

		/// <summary>
		/// True from ProcessPurchase until ConfirmPendingPurchase finishes; a purchase the store
		/// has not yet answered does not count.
		/// </summary>
		public bool OutstandingPurchaseExists ()
		{
			return currentlyPurchasingProduct != null;
		}

		//IStoreListener
		public PurchaseProcessingResult ProcessPurchase (PurchaseEventArgs e)
		{
			// Storing the product here is what makes OutstandingPurchaseExists true and blocks
			// further purchases.
			currentlyPurchasingProduct = e.purchasedProduct;

			DoWebTrace ("IAP Processing Purchase", "Processing Purchase: " + e.purchasedProduct.definition.storeSpecificId);

			ProcessPendingPurchase ();

			// Pending keeps the store transaction open until ConfirmPendingPurchase confirms it
			// through the controller.
			return PurchaseProcessingResult.Pending;
		}

		//IStoreListener
		public void OnPurchaseFailed (Product i, PurchaseFailureReason p)
		{
			DoWebTrace ("IAP Process Purchase FAIL", "Process Purchase FAIL " + i.definition.storeSpecificId + ": " + p);
			// UserCancelled and Unknown close without an alert; the other reasons show a localized
			// alert with a reason text, and the default case formats the enum value itself.
			switch (p) {
			case PurchaseFailureReason.PurchasingUnavailable:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Purchase Unavailable"), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			case PurchaseFailureReason.ExistingPurchasePending:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Existing Purchase Pending"), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			case PurchaseFailureReason.PaymentDeclined:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Payment Decline"), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			case PurchaseFailureReason.ProductUnavailable:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Product Unavailable"), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			case PurchaseFailureReason.SignatureInvalid:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), "Signature Invalid"), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			case PurchaseFailureReason.UserCancelled:
			case PurchaseFailureReason.Unknown:
				break;
			default:
				GameMaster.instance.ShowNativeAlert (ScriptLocalization.Get ("IAPErrorTitle"), string.Format (ScriptLocalization.Get ("IAPError"), p), ScriptLocalization.Get ("Ok"), () => {
				});
				break;
			}

			// The UI is unlocked for every reason; currentlyPurchasingProduct is left alone, since
			// only ProcessPurchase sets it.
			NetworkIssueDisplay.instance.HideWaitingDisplay ();
			ShopUI.instance.SetGemButtonsInteractable (true);
			ButtonLimiter.EnableServerButtons ();
		}

		public void ProcessPendingPurchase ()
		{
			// Builds the verification record from the current product, so
			// currentlyPurchasingProduct must already be set, as ProcessPurchase does before
			// calling this.
			var receiptObject = new IAPVerifyInfo {
				iapID = currentlyPurchasingProduct.definition.storeSpecificId,
				transactionID = currentlyPurchasingProduct.transactionID,
				currencyCode = currentlyPurchasingProduct.metadata.isoCurrencyCode,
				localizedPrice = Convert.ToDouble (currentlyPurchasingProduct.metadata.localizedPrice),
				build = GameMaster.instance.GameVersion,
				ts = GameMaster.instance.ClientTimeUTC ()
			};

			Debug.Log (Newtonsoft.Json.JsonConvert.SerializeObject (receiptObject));

			// The Unity IAP receipt is JSON with a Payload string, and that payload is parsed
			// again as JSON to read its signature and json entries; malformed JSON or a missing
			// key throws here.
			var json = Newtonsoft.Json.Linq.JObject.Parse (currentlyPurchasingProduct.receipt);
			var payload = json.Value<string> ("Payload");
			receiptObject.payload = payload;
			receiptObject.platform = "Android";
			DoWebTrace ("GoogleReceiptJson", currentlyPurchasingProduct.receipt);
			Dictionary<string, string> parsedReceiptPayload = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>> (payload);
			// The signature string is UTF-8 encoded and then Base64 encoded before it is sent.
			receiptObject.googleSignature = Convert.ToBase64String (Encoding.UTF8.GetBytes (parsedReceiptPayload ["signature"]));
			receiptObject.googlePurchaseData = parsedReceiptPayload ["json"];
			receiptObject.sandbox = false;
			DoWebTrace ("IAP Process Purchase sent to Web API", Newtonsoft.Json.JsonConvert.SerializeObject (receiptObject));
			// The type comes from PlayerPrefs, so it is whatever BeginPurchase last stored,
			// possibly in an earlier session.
			switch (currentPurchaseType) {
			case "GEMS":
				{
					(new PurchaseGemsWebRequest ()).Send (currentlyPurchasingProduct.definition.storeSpecificId, Newtonsoft.Json.JsonConvert.SerializeObject (receiptObject));
					break;
				}
			case "TIERBUNDLE":
				{
					(new PurchaseTierBundleV2WebRequest ()).Send (currentlyPurchasingProduct.definition.storeSpecificId, Newtonsoft.Json.JsonConvert.SerializeObject(receiptObject));
					break;
				}
			// Offer requests also carry the stored track and purchase id; the offer source and
			// track are cleared once the request is sent.
			case "OFFER":
				{
					(new PurchaseOfferWebRequest ()).Send (currentPurchaseTrack, currentPurchaseId, Newtonsoft.Json.JsonConvert.SerializeObject(receiptObject), pendingOfferSource, false);
					pendingOfferSource = null;
					currentPurchaseTrack = string.Empty;
					break;
				}
			// Unknown or empty type: confirmed straight away as failed, which closes the
			// transaction with no server call and no revenue logging.
			default:
				DoWebTrace ("IAP ProcessPendingPurchase", "ProcessPendingPurchase doesn't know what we're buying anymore.  Just confirming with a failure.");
				ConfirmPendingPurchase (false, 0);
				break;
			}
		}

		/// <summary>
		/// Closes the current transaction whatever the outcome: unlocks the UI, confirms the
		/// product with the store, logs revenue only when succeeded is true, then clears
		/// currentlyPurchasingProduct. A current product must exist when this is called.
		/// </summary>
		public void ConfirmPendingPurchase (bool succeeded, double localPrice)
		{
			NetworkIssueDisplay.instance.HideWaitingDisplay ();
			ShopUI.instance.SetGemButtonsInteractable (true);
			ButtonLimiter.EnableServerButtons ();

			DoWebTrace ("IAP ConfirmPendingPurchaseResult", "ConfirmPendingPurchase from Web API: " + succeeded + ": " + currentlyPurchasingProduct.transactionID);

			_controller.ConfirmPendingPurchase (currentlyPurchasingProduct);

			DoWebTrace ("IAP PurchaseConfirmed", "Purchase Confirmed" + currentlyPurchasingProduct.transactionID);

			if (succeeded) {
				if (FB.IsInitialized) {
					DoWebTrace ("IAP FBLogPurchaseStart", "Logging purchase for: " + currentlyPurchasingProduct.transactionID);
					try {
						var iapParameterEntry = new Dictionary<string, object> ();
						iapParameterEntry ["siege_packagename"] = currentlyPurchasingProduct.definition.storeSpecificId;
						// The thread culture is switched to invariant around the Facebook call so
						// any number formatting inside it uses invariant rules; the catch only
						// traces the error, so the rest of the confirmation still runs.
						var oldloc = Thread.CurrentThread.CurrentCulture;
						Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
						FB.LogPurchase ((float)localPrice, currentlyPurchasingProduct.metadata.isoCurrencyCode, iapParameterEntry);
						Thread.CurrentThread.CurrentCulture = oldloc;
					} catch (Exception e) {
						// DoWebTraceAlways skips the dwtfi check, so this error is traced for any
						// player with a loaded player record.
						DoWebTraceAlways ("IAP FBLogPurchaseException", "Logging purchase for: " + currentlyPurchasingProduct.transactionID +
						"\nExceptionMessage: " + e.Message +
						"\nlocalPrice: " + (float)localPrice +
						"\nCurrency: " + currentlyPurchasingProduct.metadata.isoCurrencyCode +
						"\niapParameterEntry: " + currentlyPurchasingProduct.definition.storeSpecificId);
					}
					DoWebTrace ("IAP FBLogPurchaseEnd", "Logging purchase for: " + currentlyPurchasingProduct.transactionID);
				}

				// AppsFlyer revenue event; af_revenue uses localPrice.ToString() under the current
				// culture, so 4.99 may be written as 4,99.
				Dictionary<string, string> eventValues = new Dictionary<string, string> ();
				eventValues ["af_content_id"] = currentlyPurchasingProduct.definition.storeSpecificId;
				eventValues ["af_content_type"] = currentPurchaseType;
				eventValues ["af_revenue"] = localPrice.ToString ();
				eventValues ["af_currency"] = currentlyPurchasingProduct.metadata.isoCurrencyCode;
				AppsFlyer.trackRichEvent ("af_purchase", eventValues);
			}

			DoWebTrace ("IAP GemButtonsOn", "Purchase Confirmed" + currentlyPurchasingProduct.transactionID);

			// The transaction id is kept for the final trace because the product reference is
			// cleared first.
			var transactionID = currentlyPurchasingProduct.transactionID;
			currentlyPurchasingProduct = null;

			DoWebTrace ("IAP PurchaseComplete", "Purchase Completed" + transactionID);
		}

		/// <summary>
		/// Requests an Apple restore with an empty callback; it needs a successful initialization,
		/// since _extensions is only set in OnInitialized.
		/// </summary>
		public void RestorePurchases ()
		{
			_extensions.GetExtension<IAppleExtensions> ().RestoreTransactions ((result) => {
			});
		}

		/// <summary>
		/// Traces are sent only when GameMaster, its pmc and player all exist and the player's
		/// dwtfi equals the literal checked here; otherwise they are silently dropped.
		/// </summary>
		private void DoWebTrace (string header, string msg)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null || GameMaster.instance.pmc.player.dwtfi != "gorilla") {
				return;
			}
			(new WebTraceMessage ()).Send (header, msg);
		}

		private void DoWebTraceAlways (string header, string msg)
		{
			if (GameMaster.instance == null || GameMaster.instance.pmc == null || GameMaster.instance.pmc.player == null) {
				return;
			}
			(new WebTraceMessage ()).Send (header, msg);
		}

	}
}
