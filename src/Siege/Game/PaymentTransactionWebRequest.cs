/*
 * These classes make the game's server API calls: gem, chest, tier bundle and offer purchases,
 * draft choices, offer checks, chest opening, device and social account linking, clan creation,
 * cancelling matchmaking, and replay header lookups. Each Send sets an error behaviour and builds
 * a URL from serverPaths.APIUrl, usually with the player session token from
 * GameMaster.instance.pmc. It adds form fields with AddPostData, hands onRequestFinished to
 * CreateNewRequest as the completion callback, and then calls SendRequest. The callback parses the
 * body with Newtonsoft.Json and pushes the result into shared singletons: the player coordinator,
 * the main menu, the chest popup, the IAP manager and the info popup. Fields set in Send carry
 * state to the callback, so a second Send on the same instance overwrites them before the first
 * response is handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BestHTTP;

using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using Dalvodor.Siege.Game;
using I2.Loc;
using DG.Tweening;



namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Sends a store gem purchase with its verification data, settles the IAP manager's pending
	/// purchase, and animates the awarded gems into the header from the matching shop item.
	/// </summary>
	public class PurchaseGemsWebRequest : QueuedWebAPIRequest
	{
		/// <summary>
		/// Store IAP id saved by Send. The callback uses it to find the GemId, whose shop image is
		/// where the gem animation starts.
		/// </summary>
		string item;

		public PurchaseGemsWebRequest() : base()
		{
		}

		/// <summary>
		/// Send a request for purchasing gems.
		/// </summary>
		/// <param name="itemID">Item.</param>
		public void Send(string itemID, string verificationData)
		{
			item = itemID;

			// Most requests here use ErrorRestart. CheckNewOffersRequest uses
			// TimeoutRetryErrorRestart, and the clan, cancel and replay requests set no behaviour
			// at all.
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			// The path is APIUrl, then purchasegems, then the token and item id as segments. For
			// token "abc" and item "gems_small" it ends in purchasegems/abc/gems_small. The
			// leading "" + adds nothing.
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "purchasegems/{0}/{1}",
				              GameMaster.instance.pmc.sessionToken, itemID),
				              
				HTTPMethods.Post,
				onRequestFinished);

			// The verification string goes in the POST body, not the URL.
			AddPostData(request, "verificationData", verificationData);

			SendRequest();

		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			PurchaseGemsPayload payload = JsonConvert.DeserializeObject<PurchaseGemsPayload>(resp.DataAsText);


			// This is called before any success check, so the IAP manager hears about both
			// outcomes, along with the local price the server reports.
			GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);

			// The header animation needs a shop item's position, so it runs only when the purchase
			// succeeded and a ShopUI exists.
			if (payload.Succeeded && ShopUI.instance != null)
			{
				// The GemId is cast to int and used as an index into gemUIItems. The order of that
				// array must therefore follow the GemId values.
				GemId gemId = GameMaster.instance.MetaRuleset.StoreRules.GemIDForStoreIAPID(item);
				// Only the gem amount is nonzero here. The gem image's world position goes in the
				// second vector slot.
				GameMaster.instance.pmc.mainMenu.AddHeaderStats(0, payload.GemAmount, 0, 0, 0, Vector3.zero, ShopUI.instance.gemUIItems[(int)gemId].gemImage.rectTransform.position, Vector3.zero, Vector3.zero, Vector3.zero);
			}
			else
			{
				// This branch also runs for a successful purchase when no ShopUI exists. A popup
				// appears only if the server sent a non-empty error message.
				if (!string.IsNullOrEmpty(payload.ErrorMessage))
				{
					InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"));
				}
			}

			// The player is refreshed on every outcome, including failure.
			GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
		}
	}



	/// <summary>
	/// Buys a chest with gold. The chest popup is prepared before the request goes out, and every
	/// failure path in the callback closes it again.
	/// </summary>
	public class PurchaseChestWebRequest : QueuedWebAPIRequest
	{
		int itemID;

		public PurchaseChestWebRequest() : base()
		{
		}

		/// <summary>
		/// Send a request for purchasing a chest with Gold.
		/// </summary>
		/// <param name="chestId">Item.</param>
		public void Send(int chestId)
		{
			itemID = chestId;

			errorBehavior = WebRequestErrorHandling.ErrorRestart;


			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// The popup is initialized with the chest id before sending. A null or unsuccessful
			// payload later calls CloseUI to undo this.
			pmc.mainMenu.chestPopupUI.Initialize(chestId);

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "purchasechest/{0}/{1}",
				              pmc.sessionToken, itemID),
				              
				HTTPMethods.Get,
				onRequestFinished);



			SendRequest();

		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{

			// An empty body deserializes to null and ends in the same CloseUI as an unsuccessful
			// purchase.
			ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
			if (payload != null)
			{
				if (payload.Succeeded)
				{

					ChestReward reward = payload.Reward;

					PlayerModelCoordinator pmc = GameMaster.instance.pmc;
					pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);

					// Achievements are reported before the player refresh.
					pmc.ReportAchievements(payload.achievementPayloads);
					pmc.RefreshRemotePlayer(payload.Player);
				}
				else
				{
					GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
				}
			}
			else
			{
				GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
			}
		}
	}

    /// <summary>
    /// Buys a tier bundle through the store. The currencies are animated into the header first, and
    /// the bundle's chest reward is opened in the chest popup afterwards.
    /// </summary>
    public class PurchaseTierBundleV2WebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// The rule found in Send, kept so the delayed delegate in the callback can pass rule.Chest
        /// to the popup.
        /// </summary>
        TierBundleRuleV2 rule;
        
        public PurchaseTierBundleV2WebRequest() : base()
        {
        }

        /// <summary>
        /// Send a request for purchasing a tier bundle.
        /// </summary>
        /// <param name="storeID">Item.</param>
        public void Send(string storeID, string verificationData)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            // The store id is mapped to a bundle rule, and the URL carries rule.bundleID rather
            // than the store id.
            rule = GameMaster.instance.MetaRuleset.StoreRules.GetTierBundleRuleV2ByStoreId(storeID);


            request = CreateNewRequest("" +
                string.Format(serverPaths.APIUrl + "purchasetierbundleV2/{0}/{1}",
                pmc.sessionToken, rule.bundleID),

                HTTPMethods.Get,
                onRequestFinished);

            AddPostData(request, "verificationData", verificationData);
            
            SendRequest();

        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PurchaseTierBundlePayload rewardPayload = JsonConvert.DeserializeObject<PurchaseTierBundlePayload>(resp.DataAsText);
            if (rewardPayload != null)
            {
                // Confirmation happens only when the payload parsed. A null payload closes the
                // popup without telling the IAP manager.
                GameMaster.instance.iapManager.ConfirmPendingPurchase(rewardPayload.Succeeded, rewardPayload.LocalPrice);

                if (rewardPayload.Succeeded)
                {
                    ChestReward chestReward = rewardPayload.Reward;
                    PlayerModelCoordinator pmc = GameMaster.instance.pmc;

                    // True when some currency amount is positive and a chest reward exists. For
                    // example, Gold 500 with a reward gives true, while all amounts 0 gives false.
                    // The click block and scroll lock then hold the menu while the currencies
                    // animate, until the chest popup opens.
                    bool lockForSecondaryReward = ((rewardPayload.DustAmount > 0 || rewardPayload.GoldAmount > 0 || rewardPayload.GemAmount > 0 || rewardPayload.RunesAmount > 0) && rewardPayload.Reward != null);
                    if (lockForSecondaryReward)
                    {
                        TutorialUI.instance.clickBlock.SetActive(true);
                        pmc.mainMenu.SetScrollLock(true);
                    }

                    // The delegate passed last releases the locks, but only if they were taken. It
                    // then initializes the popup with the rule's chest and delivers the reward, in
                    // that order.
                    pmc.mainMenu.AddHeaderStats(rewardPayload.GoldAmount, rewardPayload.GemAmount, 0, rewardPayload.DustAmount, rewardPayload.RunesAmount,
                        Vector3.zero, new Vector3(1.5f, -1, 0), Vector3.zero, new Vector3(1.5f, 1, 0), Vector3.zero, delegate
                        {
                            if (lockForSecondaryReward)
                            {
                                TutorialUI.instance.clickBlock.SetActive(false);
                                pmc.mainMenu.SetScrollLock(false);
                            }
                            pmc.mainMenu.chestPopupUI.Initialize(rule.Chest);
                            pmc.mainMenu.chestPopupUI.ReceiveChestReward(chestReward, rewardPayload.Player);
                        });

                    // These run right away, outside the delegate, so achievements and the player
                    // refresh come before the chest popup.
                    pmc.ReportAchievements(rewardPayload.achievementPayloads);
                    pmc.RefreshRemotePlayer(rewardPayload.Player);
                }
                else
                {
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
            }
            else
            {
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }

    /// <summary>
    /// Sends the player's draft picks and applies the returned player.
    /// </summary>
    public class ApplyDraftChoices : QueuedWebAPIRequest
	{
		public ApplyDraftChoices() : base()
		{
		}

		public void Send(List<List<int>> choiceIndexes)
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/draftselection",
				              GameMaster.instance.pmc.sessionToken),
				              
				HTTPMethods.Get,
				onRequestFinished);

			// The nested index lists are sent as one JSON form field. For example, [[0,2],[1]]
			// becomes the string "[[0,2],[1]]".
			AddPostData(request, "draftChoices", JsonConvert.SerializeObject(choiceIndexes));

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// A null payload changes nothing and gives no UI feedback.
			APIPlayerPayload payload = JsonConvert.DeserializeObject<APIPlayerPayload>(resp.DataAsText);
			if (payload != null)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;
				pmc.RefreshRemotePlayer(payload.Player);
			}
		}
	}




	/// <summary>
	/// Asks the server for new offers and applies the returned player, if there is one.
	/// </summary>
	public class CheckNewOffersRequest : QueuedWebAPIRequest
	{
		public CheckNewOffersRequest() : base()
		{
		}

		/// <summary>
		/// Static, so all instances share one flag. Send sets it to true just before sending, and
		/// no class here sets it back.
		/// </summary>
		static public bool OfferInRoute { get; set; }
	
		public void Send()
		{
			// The only request here that uses TimeoutRetryErrorRestart.
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/checknewoffers",
				              GameMaster.instance.pmc.sessionToken),
				              HTTPMethods.Get,
				onRequestFinished);

			OfferInRoute = true;
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// A null response is logged and an empty body is ignored, so neither case changes the
			// player.
			if (resp == null)
			{
				Debug.Log("checknewoffers response was null!");
				return;
			}

			if (string.IsNullOrEmpty(resp.DataAsText))
			{
				return;
			}

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			// The body is a bare Player, not a wrapper payload.
			Player payload = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
		
			pmc.RefreshRemotePlayer(payload);

		}
	}



	/// <summary>
	/// Buys a special offer, paid by IAP or otherwise depending on the offer type. It then updates
	/// the offer carousel, animates the currencies and queues the card and chest rewards.
	/// </summary>
	public class PurchaseOfferWebRequest : QueuedWebAPIRequest
	{

        /// <summary>
        /// The offer id from Send. The callback reads only track.
        /// </summary>
        private string offerId;

		/// <summary>
		/// The carousel UI that started the purchase. It may be null, and every use is guarded.
		/// </summary>
		SpecialOfferUI offerSource;

		/// <summary>
		/// The offer track, used in the callback to find the current offer in the player's state.
		/// </summary>
		string track;

		public PurchaseOfferWebRequest() : base()
		{
		}

		/// <summary>
		/// Send a request for purchasing a special offer.
		/// </summary>
		public void Send(string theTrack, string offer, string verificationData, SpecialOfferUI offerSource, bool spendGems)
		{
            track = theTrack;
			offerId = offer;

			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			this.offerSource = offerSource;

            // spendGems is formatted through bool.ToString as "True" or "False". For example,
            // track "daily", offer "o1" and true give purchaseoffer/token/daily/o1/True.
            string url = string.Format(serverPaths.APIUrl + "purchaseoffer/{0}/{1}/{2}/{3}", GameMaster.instance.pmc.sessionToken, theTrack, offer, spendGems);
            
            request = CreateNewRequest(
				url,
				              HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "verificationData", verificationData);

			SendRequest();
		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			PurchaseOfferPayload payload = JsonConvert.DeserializeObject<PurchaseOfferPayload>(resp.DataAsText);

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			Player player = pmc.player;

			// The pending flag is cleared whatever the outcome, but only when a source UI was
			// given.
			if (offerSource != null)
			{
				offerSource.carousel.specialOfferPurchasePending = false;
			}



			// This reads the local player before the refresh at the end. Only offers of type IAP
			// confirm with the IAP manager, and other purchase types skip it.
			CurrentOffer offer = player.OfferState.GetCurrentOffer(track);
			if (offer.Type == CurrentOffer.OfferPurchaseType.IAP)
			{
				GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);

			}
            Debug.Log("track: " + track);

			if (payload.Succeeded)
			{

				// True when some currency is positive and there is at least one chest or card
				// payload. For example, 100 gems plus one card gives true, while 100 gems and no
				// cards or chests gives false.
				bool lockForSecondaryReward = 
					((payload.DustAwarded > 0 || payload.GoldAwarded > 0 || payload.GemsAwarded > 0 || payload.RunesAwarded > 0) 
						&& ((payload.ChestPayloads != null && payload.ChestPayloads.Count > 0) 
							|| (payload.CardPayloads != null && payload.CardPayloads.Count > 0)));
				if (lockForSecondaryReward)
				{
					TutorialUI.instance.clickBlock.SetActive(true);
					pmc.mainMenu.SetScrollLock(true);
				}

				if (offerSource != null)
				{
					// Set before the header animation starts.
					offerSource.carousel.specialOfferRewardAnimating = true;
				}


				// The last position is passed as Vector2.zero and converted implicitly to Vector3.
				pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, payload.DustAwarded, payload.RunesAwarded,
			                             Vector3.zero, new Vector3(1.5f, -1, 0), Vector3.zero, new Vector3(1.5f, 1, 0), Vector2.zero, delegate
		                        {
									if (lockForSecondaryReward)
									{
										TutorialUI.instance.clickBlock.SetActive(false);
										pmc.mainMenu.SetScrollLock(false);
									}
									// The cards and chests are queued only after the header
									// animation's delegate runs, together with the returned player
									// and the source UI, which may be null.
									pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, offerSource);
		});
			}
			else
			{
				if (!string.IsNullOrEmpty(payload.ErrorMessage))
				{
					InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"));
				}
			}

			// Achievements and the player refresh run on both success and failure.
			GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
			GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
		}
	}

	/// <summary>
	/// Opens the free chest. The popup is prepared with a fixed chest id of 1 before the request.
	/// </summary>
	public class OpenFreeChestWebRequest : QueuedWebAPIRequest
	{
		public OpenFreeChestWebRequest() : base()
		{
		}

		public void Send()
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.mainMenu.chestPopupUI.Initialize(1);

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/openfreechest",
				              pmc.sessionToken),
				              
				HTTPMethods.Get,
				onRequestFinished);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
			if (payload != null)
			{
				// The branch depends on whether a reward is present, not on a Succeeded flag. A
				// null reward closes the popup.
				if (payload.Reward != null)
				{
					ChestReward reward = payload.Reward;
					GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);
				}
				else
				{
					GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
				}

				GameMaster.instance.pmc.ReportAchievements(payload.achievementPayloads);
				// Unlike the purchase paths, a null Player is skipped rather than passed to
				// RefreshRemotePlayer.
				if (payload.Player != null)
				{
					GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
				}
			}
			else
			{
				GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
			}
		}
	}

	/// <summary>
	/// Opens the challenge chest. The chest id is looked up by name, "ChallengeDraft" or
	/// "Challenge" depending on isDraft.
	/// </summary>
	public class OpenChallengeChestWebRequest : QueuedWebAPIRequest
	{
		public OpenChallengeChestWebRequest() : base()
		{
		}

		public void Send(bool isDraft)
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
	        MetaRuleset meta = GameMaster.instance.MetaRuleset;

            pmc.mainMenu.chestPopupUI.Initialize(
                isDraft ?
                    meta.GetChestIDByName("ChallengeDraft")
                    : meta.GetChestIDByName("Challenge"));

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/openchallengechest",
				              pmc.sessionToken),
				              
				HTTPMethods.Get,
				onRequestFinished);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
			if (payload != null)
			{
				if (payload.Reward != null)
				{
					ChestReward reward = payload.Reward;
					GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(reward, payload.Player);
					// Hacky, but to get the challenge to do what we want...
					GameMaster.instance.pmc.mainMenu.challengeUI.ShowChallengeSelectionScreen();
				}
				else
				{
					GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
				}

				GameMaster.instance.pmc.ReportAchievements(payload.achievementPayloads);
				if (payload.Player != null)
				{
					GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
				}
			}
			else
			{
				GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
			}
		}
	}

	/// <summary>
	/// Asks the server for a device link string and hands the raw body, not JSON, to the player
	/// coordinator.
	/// </summary>
	public class GenerateDeviceLinkWebRequest : QueuedWebAPIRequest
	{
		public GenerateDeviceLinkWebRequest() : base()
		{
		}

		public void Send()
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/generatedevicelink",
				              GameMaster.instance.pmc.sessionToken),
				              
				HTTPMethods.Get,
				onRequestFinished);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{

			string linkString = resp.DataAsText;

			GameMaster.instance.pmc.GotDeviceLinkString(linkString);
		}
	}

	/// <summary>
	/// Links this device to the player named by a link string, sending the device id, platform, OS
	/// and model.
	/// </summary>
	public class LinkDeviceWebRequest : QueuedWebAPIRequest
	{
		public LinkDeviceWebRequest() : base()
		{
		}

		public void Send(string deviceLink)
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/linkdevicetoplayer/{1}",
				              GameMaster.instance.pmc.sessionToken,
				              deviceLink),

				HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "deviceID", GameMaster.DeviceIdentifier());
			AddPostData(request, "platform", GameMaster.GetPlatform());
			AddPostData(request, "osVersion", SystemInfo.operatingSystem);
			AddPostData(request, "deviceModel", SystemInfo.deviceModel);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// Only an exact, case-sensitive body of "OK" counts as success and restarts the game.
			// Any other body reports a link error.
			if (resp.DataAsText == "OK")
			{
				GameMaster.instance.TryARestart();
			}
			else
			{
				GameMaster.instance.pmc.GotDeviceLinkError();
			}
		}
	}

	/// <summary>
	/// Links a social platform id to the player, unless the id is already in this device's stored
	/// skip list.
	/// </summary>
	public class AssociateSocialIDWebRequest : QueuedWebAPIRequest
	{
		string plat;
		string sID;

		public AssociateSocialIDWebRequest() : base()
		{
		}

		public void Send(string platform, string sID_in)
		{

			// The PlayerPrefs key is the prefix plus the device id, and its value is a
			// comma-joined list of social ids. Contains is a substring test, so with ",12345"
			// stored, an id of "234" also returns early.
			if(PlayerPrefs.GetString("DontaskToLink:"+GameMaster.DeviceIdentifier(),string.Empty).Contains(sID_in))
				return;

			sID = sID_in;
			plat = platform;
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			// The format string has two placeholders, so the social id argument does not reach the
			// path. The id travels in the socialID form field instead.
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/associatesocialidV2/{1}",
				              GameMaster.instance.pmc.sessionToken,
				              platform,sID),
				              
				HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "socialID", sID);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			AssociateSocialIDPayload asip = JsonConvert.DeserializeObject<AssociateSocialIDPayload>(resp.DataAsText);

			// On CrossLinkNotAllowed the error is shown and ",sID" is appended to the skip list.
			// An empty list becomes ",abc", then ",abc,def". The early return skips the refresh
			// and the SocialManager notice.
			if(asip.ReturnCode == "CrossLinkNotAllowed")
			{
				InfoPopupUI.instance.ShowInfo( ScriptLocalization.Get("CrossLinkNotAllowed"),ScriptLocalization.Get("GenericProblemHeader"));
				PlayerPrefs.SetString("DontaskToLink:"+GameMaster.DeviceIdentifier(),PlayerPrefs.GetString("DontaskToLink:"+GameMaster.DeviceIdentifier(),string.Empty) + "," + sID);
				return;
			}

			GameMaster.instance.pmc.RefreshRemotePlayer(asip.Player);
			// The platform and social id saved in Send are reported to SocialManager along with
			// the full payload.
			SocialManager.instance.SocialAssociationComplete(plat,sID,asip);
		}
	}

    /// <summary>
    /// Moves a social id to the current player. The platform goes in the path, the id in a form
    /// field, and the reply is a bare Player.
    /// </summary>
    public class MoveSocialIDToPlayerWebRequest : QueuedWebAPIRequest
    {
        string sID;

        public MoveSocialIDToPlayerWebRequest() : base()
        {
        }

        public void Send(string platform, string sID)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            request = CreateNewRequest("" +
                string.Format(serverPaths.APIUrl + "player/{0}/movesocialidtoplayer/{1}",
                              GameMaster.instance.pmc.sessionToken,
                              platform), HTTPMethods.Post,
                onRequestFinished);

            AddPostData(request, "socialID", sID);

            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            Player p = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
            GameMaster.instance.pmc.RefreshRemotePlayer(p);
        }
    }

	/// <summary>
	/// Links the device through a social id, sending the same device fields as LinkDeviceWebRequest
	/// plus socialID.
	/// </summary>
	public class LinkDeviceSocialWebRequest : QueuedWebAPIRequest
	{
		public LinkDeviceSocialWebRequest() : base()
		{
		}

		public void Send(string platform,string sID)
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/linkdevicetoplayersocial/{1}",
				              GameMaster.instance.pmc.sessionToken,
				              platform),
				              
				HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "deviceID", GameMaster.DeviceIdentifier());
			AddPostData(request, "platform", GameMaster.GetPlatform());
			AddPostData(request, "osVersion", SystemInfo.operatingSystem);
			AddPostData(request, "deviceModel", SystemInfo.deviceModel);
			AddPostData(request,"socialID",sID);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			// "OK" restarts and "OtherPlayerLoggedIn" shows a popup. Any other body does nothing.
			if (resp.DataAsText == "OK")
			{
				Debug.Log("Social linking success");
				GameMaster.instance.TryARestart();
			}else if(resp.DataAsText =="OtherPlayerLoggedIn")
			{
				InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get("AlreadyLoggedIn"),ScriptLocalization.Get("AlreadyLoggedInTitle"));
			}
		}
	}

	/// <summary>
	/// Creates a clan. Every setting is sent as a string form field, with enums as their names and
	/// bools as "True" or "False". No error behaviour is set.
	/// </summary>
	public class CreateClanWebRequest : QueuedWebAPIRequest
	{
		public CreateClanWebRequest() : base()
		{
		}

		public void Send(string clanName, ClanLocationType locType, string locString, string desc, int icon, int background, int border, int minTier, ClanRecruitmentType recruitment, bool useGems)
		{
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "clans/createclan/{0}",
				              GameMaster.instance.pmc.sessionToken),
				              
				HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "clanName", clanName);
			AddPostData(request, "locationType", locType.ToString());
			AddPostData(request, "location", locString);
			AddPostData(request, "clanDesc", desc);
			AddPostData(request, "icon", icon.ToString());
			AddPostData(request, "background", background.ToString());
			AddPostData(request, "border", border.ToString());
			AddPostData(request, "minTier", minTier.ToString());
			AddPostData(request, "recruitment", recruitment.ToString());
			AddPostData(request, "useGems", useGems.ToString());

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			CreateClanPayload payload = JsonConvert.DeserializeObject<CreateClanPayload>(resp.DataAsText);
			// On success the clan is assigned to playerClan before the clan screen is initialized
			// and chat connects. A failure does nothing.
			if (payload != null && payload.Succeeded)
			{
				GameMaster.instance.pmc.playerClan = payload.Clan;
				GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
				GameMaster.instance.pmc.mainMenu.clanScreen.Initialize(GameMaster.instance.pmc);
				GameMaster.instance.pmc.ConnectClanChat();
			}
		}
	}
	
	public class CancelMatchmakingWebRequest : QueuedWebAPIRequest
	{
		/// <summary>
		/// The coordinator current at send time. The callback makes that one leave, even if another
		/// has become current since.
		/// </summary>
		GameCoordinator requestedCancelCoordinator;

		public CancelMatchmakingWebRequest() : base()
		{
		}
		
		public void Send(string battleToken)
		{
			requestedCancelCoordinator = GameCoordinator.instance;
			
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "player/{0}/cancelbattle/{1}",
				              GameMaster.instance.pmc.sessionToken,
				              battleToken),
				              
				HTTPMethods.Get,
				onRequestFinished);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			GenericResultPayload payload = JsonConvert.DeserializeObject<GenericResultPayload>(resp.DataAsText);

			if (payload != null && payload.Succeeded)
			{
				// The cancel is acted on only if the current coordinator is a
				// BattleRelayGameCoordinator. It is the captured coordinator that leaves the
				// battle.
				BattleRelayGameCoordinator coord = GameCoordinator.instance as BattleRelayGameCoordinator;
				if (coord != null)
				{
					requestedCancelCoordinator.LeaveBattle();
				}
			}

		}
	}
	
	/// <summary>
	/// Fetches a player's replay headers and passes the list to a callback. It derives from
	/// WebAPIRequest rather than QueuedWebAPIRequest.
	/// </summary>
	public class FetchReplayHeaders : WebAPIRequest
	{
		Action<List<BattleHeader>> finishAction;

		/// <summary>
		/// Sent as the secretKey form field, in the count-limited overload only.
		/// </summary>
		const string REPLAY_SECRET = "<REPLAY_SECRET>";

		public FetchReplayHeaders() : base()
		{
		}
		
		public void Send(string playerProfileId, Action<List<BattleHeader>> finish)
		{
			finishAction = finish;

			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "getplayerbattleheaders/{0}", playerProfileId),

				HTTPMethods.Get,
				onRequestFinished);

			SendRequest();
		}

		public void Send(string playerProfileId, Action<List<BattleHeader>> finish, int maxHeaders, string currentVersion)
		{
			finishAction = finish;

			// The POST variant puts the profile id, the maximum count and the version in the path,
			// so a limit of 10 gives getplayerbattleheaderscount/pid/10/ followed by the version.
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "getplayerbattleheaderscount/{0}/{1}/{2}", playerProfileId, maxHeaders, currentVersion),

				HTTPMethods.Post,
				onRequestFinished);

			AddPostData(request, "secretKey", REPLAY_SECRET);

			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			List<BattleHeader> battleHeaders = JsonConvert.DeserializeObject<List<BattleHeader>>(resp.DataAsText);
			// The callback receives whatever Json.NET produced, which is null for an empty body.
			finishAction(battleHeaders);
		}
	}
	
	/// <summary>
	/// Fetches one battle header by GUID. When there is no response or the body is empty, it shows
	/// floating text instead, and the callback is not called.
	/// </summary>
	public class GetBattleHeaderWebRequest : QueuedWebAPIRequest
	{
		Action<BattleHeader> finishAction;

		public GetBattleHeaderWebRequest() : base()
		{
		}
		
		public void Send(string battleGUID, Action<BattleHeader> finish)
		{
			finishAction = finish;
			
			request = CreateNewRequest("" +
				string.Format(serverPaths.APIUrl + "getbattleheader/{0}", battleGUID),
				              
				HTTPMethods.Get,
				onRequestFinished);
			
			SendRequest();
		}
		
		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			if (resp != null && !String.IsNullOrEmpty(resp.DataAsText))
			{
				BattleHeader battleHeader = JsonConvert.DeserializeObject<BattleHeader>(resp.DataAsText);
				finishAction(battleHeader);
			}
			else if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get("ReplayUnavailable"), Color.white);
			}
		}
	}
}
