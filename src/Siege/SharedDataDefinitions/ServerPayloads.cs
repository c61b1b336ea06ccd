/*
 * Defines the response shapes the server sends for API calls, serialized with Json.NET. Most types
 * derive from APIPayload, whose ToString writes the whole object as JSON. Types derived from
 * APIPlayerPayload also carry a Player. GenericRewardPayload adds currency amounts and nested
 * chest, card and achievement lists, which purchase, offer, daily deal and inbox responses
 * inherit. Achievement, InfoFriendForRequest, SiegeSocialInfo, IAPVerifyInfo, ProcessedAction,
 * ReplayDisplayPayload and FriendlyBattleMessagePayload do not derive from APIPayload.
 * CurrentChallengesPayload is the only type with logic beyond data: a lookup by id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	/// <summary>
	/// Achieved and Rewarded are independent flags; nothing here ties one to the other or to
	/// Progress.
	/// </summary>
	public class Achievement
	{
		public Achievement()
		{
		}

		public AchievementId AchievementId { get; set; }
		public int Progress { get; set; }
		public bool Achieved { get; set; }
		public bool Rewarded { get; set; }
	}

	public class APIPayload
	{
		public APIPayload()
		{
		}

		/// <summary>
		/// SerializeObject uses the runtime type, so every derived payload writes its own fields as
		/// well as inherited ones, using default Json.NET settings.
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public class VersionCheckPayload : APIPayload
	{
		/// <summary>
		/// These are public fields rather than properties; Json.NET serializes public fields as
		/// well, so they appear in the JSON.
		/// </summary>
		public VersionCeckStatus status;
		public string updateURL;
		public string versionCanUpdateTo;

		public VersionCheckPayload()
		{
		}
			
	}

	public class MetaRulesPayload : APIPayload
	{
		public MetaRulesPayload()
		{
		}

		/// <summary>
		/// The rules arrive as a JSON string nested inside the JSON payload and must be parsed
		/// separately; the hash travels beside it, and nothing here compares the two.
		/// </summary>
		public string metaRulesJSON { get; set; }

		public string metaRulesHash { get; set; }
		
	}

	public class BattleRulesPayload : APIPayload
	{
		public BattleRulesPayload()
		{
		}

		/// <summary>
		/// Same shape as MetaRulesPayload, carrying the battle rules instead.
		/// </summary>
		public string battleRulesJSON { get; set; }

		public string battleRulesHash { get; set; }
	}

	public class APIPlayerPayload : APIPayload
	{
		public APIPlayerPayload()
		{
		}

		/// <summary>
		/// Inherited by every player-bearing payload below; a null Player is written as JSON null
		/// under default settings.
		/// </summary>
		public Player Player { get; set; }

		/// <summary>
		/// Produces the same output as the base override, because the runtime type already decides
		/// which members are written.
		/// </summary>
		public override string ToString()
		{
			return JsonConvert.SerializeObject(this);
		}
	}

	public class AssociateSocialIDPayload : APIPlayerPayload
	{
		public AssociateSocialIDPayload ()
		{
		}

		public string ReturnCode { get; set; }
		public string OtherPlayerName { get; set; }
		public int OtherPlayerLevel { get; set; }
		public int OtherPlayerTier { get; set; }
	}

	public class SearchClanPayload : APIPayload
	{
		public SearchClanPayload()
		{
		}

		/// <summary>
		/// Derives from APIPayload directly, so a clan search result carries no Player.
		/// </summary>
		public List<Clan> Clans { get; set; }
	}

	public class CreateClanPayload : APIPlayerPayload
	{
		public CreateClanPayload()
		{
		}

		public Clan Clan { get; set; }
		public bool Succeeded { get; set; }
		public string Error { get; set; }
	}

	public class JoinClanPayload : APIPlayerPayload
	{
		public JoinClanPayload()
		{
		}

		/// <summary>
		/// Reports the join outcome as a JoinClanRequestResult value rather than the Succeeded flag
		/// the other clan payloads use.
		/// </summary>
		public JoinClanRequestResult result { get; set; }
		public Clan Clan { get; set; }
	}

	public class LeaveClanPayload : APIPlayerPayload
	{
		public LeaveClanPayload()
		{
		}

		public bool Succeeded { get; set; }
		public string Error { get; set; }
	}

	public class ClanInfoPayload : APIPayload
	{
		public ClanInfoPayload()
		{
		}

		/// <summary>
		/// Member profiles and online member ids are separate lists; onlineCount is stored on its
		/// own and is not derived from onlineMemberIds here.
		/// </summary>
		public Clan clan { get; set; }
		public List<PlayerProfile> members { get; set; }
		public List<string> onlineMemberIds { get; set; }
		public int onlineCount { get; set; }
		public DateTime timeCreated { get; set; }
	}

	public class ClanChatPayload : APIPayload
	{
		public ClanChatPayload()
		{
		}

		public List<ClanMessage> chatMessages { get; set; }
	}

	public class PlayerBattleRewardPayload : APIPlayerPayload
	{
		public PlayerBattleRewardPayload()
		{
		}

		/// <summary>
		/// ChallengeRewards is a whole GenericRewardPayload, which itself derives from
		/// APIPlayerPayload, so this response can hold a second Player nested inside it.
		/// </summary>
		public ChestSlot Chest { get; set; }
		public int VictoryPoints { get; set; }
		public bool TierChanged { get; set; }
		public int GoldAward { get; set; }
		public List<AchievementReportPayload> achievementPayloads { get; set; }
		public int DestructionPoints { get; set; }
		public int RunePoints { get; set; }
		public GenericRewardPayload ChallengeRewards { get; set; }
		public bool ChallengeCompleted { get; set; }
		public bool PlayerWon { get; set; }
	}

	/// <summary>
	/// ChestOpenPayload and AchievementReportPayload entries are themselves APIPlayerPayloads, so
	/// each nested item can carry its own Player as well.
	/// </summary>
	public class GenericRewardPayload : APIPlayerPayload
	{
		public GenericRewardPayload()
		{
		}

		public int GoldAwarded { get; set; }
		public int GemsAwarded { get; set; }
		public int DustAwarded { get; set; }
		public int RunesAwarded { get; set; }
		public List<ChestOpenPayload> ChestPayloads { get; set; }
		public List<CardRewardObject> CardPayloads { get; set; }
		public List<AchievementReportPayload> AchievementPayloads { get; set; }
	}

	/// <summary>
	/// Inherits the reward fields, so a single response reports both what was paid (GemsSpent,
	/// GoldSpent, LocalPrice) and what was granted.
	/// </summary>
	public class PurchaseOfferPayload : GenericRewardPayload
	{
		public PurchaseOfferPayload ()
		{
		}

		public bool Succeeded { get; set; }
		public string ErrorMessage { get; set; }
		public double LocalPrice { get; set; }
		public int GemsSpent { get; set; }
		public int GoldSpent { get; set; }
	}

	/// <summary>
	/// Adds no members to GenericRewardPayload, so its JSON has exactly the base shape.
	/// </summary>
	public class ChallengeOneTimeOfferPayload : GenericRewardPayload
	{
		public ChallengeOneTimeOfferPayload ()
		{
		}
	}

	public class JoinChallengePayload : APIPlayerPayload
	{
		public JoinChallengePayload()
		{
		}

		public bool Succeeded { get; set; }
		public int EntryFee { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class LeaveChallengePayload : APIPlayerPayload
	{
		public LeaveChallengePayload()
		{
		}

		public bool Succeeded { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Used as a standalone response and also as an element of GenericRewardPayload.ChestPayloads.
	/// </summary>
	public class ChestOpenPayload : APIPlayerPayload
	{
		public ChestOpenPayload()
		{
		}

		public bool Succeeded { get; set; }
		public string ErrorMessage { get; set; }
		public int ChestId { get; set; }
		public int Tier { get; set; }
		public ChestReward Reward { get; set; }
		public int gemsSpent { get; set; }
		public List<AchievementReportPayload> achievementPayloads { get; set; }
	}

	public class StoreContentsPayload : APIPlayerPayload
	{
		public StoreContentsPayload()
		{
		}

		public bool NewStoreContent { get; set; }
	}

	public class TutorialUpdatePayload : APIPlayerPayload
	{
		public TutorialUpdatePayload()
		{
		}

		public bool NewTutorialAvailable { get; set; }
	}

	public class TutorialGemsPayload : APIPlayerPayload
	{
		public TutorialGemsPayload()
		{
		}

		public bool Succeeded { get; set; }

		public int GemsAmount { get; set; }
	}

	public class RefreshDealsPayload : APIPlayerPayload
	{
		public RefreshDealsPayload()
		{
		}

		public bool Succeeded { get; set; }

		public int GoldAward { get; set; }
	}

	public class PurchaseCardPayload : APIPlayerPayload
	{
		public PurchaseCardPayload()
		{
		}

		public bool Succeeded { get; set; }

		public int PurchasedCard { get; set; }

		public int NewCardCount { get; set; }

		public bool NewStoreContent { get; set; }
		public int gemsSpent { get; set; }
		public int goldSpent { get; set; }
		public int goldValue { get; set; }

		public int quantity { get; set; }
	}

	/// <summary>
	/// Derives from GenericRewardPayload, unlike PurchaseCardPayload, so a daily deal response can
	/// report chest, card and achievement rewards together.
	/// </summary>
	public class PurchaseDailyDealPayload : GenericRewardPayload
    {
        public PurchaseDailyDealPayload()
		{
		}

		public bool Succeeded { get; set; }
		public bool NewStoreContent { get; set; }
		public int gemsSpent { get; set; }
		public int goldSpent { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class PurchaseGoldPayload : APIPlayerPayload
	{
		public PurchaseGoldPayload ()
		{
		}

		public bool Succeeded { get; set; }
		public int GoldAmount { get; set; }
		public bool NewStoreContent { get; set; }

		public int gemsSpent { get; set; }
	}

	public class PurchaseGemsPayload : APIPlayerPayload
	{
		public PurchaseGemsPayload ()
		{
		}

		public bool Succeeded { get; set; }
		public int GemAmount { get; set; }
		public double LocalPrice { get; set; }
		public bool NewStoreContent { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class PurchaseTierBundlePayload : APIPlayerPayload
	{
		public PurchaseTierBundlePayload()
		{
		}

		public bool Succeeded { get; set; }
		public int GemAmount { get; set; }
		public int GoldAmount { get; set; }
		public int DustAmount { get; set; }
		public int RunesAmount { get; set; }
		public double LocalPrice { get; set; }
		public bool NewStoreContent { get; set; }
		public ChestReward Reward { get; set; }
		public List<AchievementReportPayload> achievementPayloads { get; set; }
		public string ErrorMessage { get; set; }
	}

	public class ServerPingPayload : APIPayload
	{
		public ServerPingPayload()
		{
		}

		/// <summary>
		/// Json.NET writes DateTime values as ISO 8601 strings by default.
		/// </summary>
		public DateTime ServerDateTime { get; set; }
		/// <summary>
		/// Each Check flag is a separate bool, so any combination can be set in one ping.
		/// </summary>
		public bool CheckStoreContent { get; set; }
		public bool CheckFreeChests { get; set; }
		public bool CheckChampionChests { get; set; }
		public bool CheckActionQueue { get; set; }
		public bool CheckChallenges { get; set; }
		public bool CheckChallengeRules { get; set; }
	}

	public class UpgradeCardPayload : APIPlayerPayload
	{
		public UpgradeCardPayload()
		{
		}

		public bool PlayerLeveledUp { get; set; }
		public bool Succeeded { get; set; }
		public int gemsSpent { get; set; }
		public int goldSpent { get; set; }
		public List<AchievementReportPayload> achievementPayloads { get; set; }
	}

	public class UpgradeRunePayload : APIPlayerPayload
	{
		public UpgradeRunePayload()
		{
		}

		public bool Succeeded { get; set; }
		public int runePointsSpent { get; set; }
	}

	public class BoostRuneCooldownPayload : APIPlayerPayload
	{
		public BoostRuneCooldownPayload()
		{
		}

		public bool Succeeded { get; set; }
		public int gemsSpent { get; set; }
	}


	public class LoginPayload : APIPlayerPayload
	{
		public LoginPayload()
		{
		}

		public string sessionToken { get; set; }

		public string activeBattleToken { get; set; }

		public string LoginResult { get; set; }

		public int banDays { get; set; }

		public string currentEmoteSet { get; set; }

		public Clan playerClan { get; set; }

		/// <summary>
		/// Uses the same ProcessedAction list type that ProcessActionQueuePayload returns, so
		/// actions processed at login arrive in the same shape.
		/// </summary>
		public List<ProcessedAction> processedActions { get; set; }
	}

	public class SetNamePayload : APIPlayerPayload
	{
		public SetNamePayload()
		{
		}
						
		public bool Succeeded { get; set; }

		public string errorCode { get; set; }
	}

	/// <summary>
	/// Pairs a social id with its source; FriendInfoRequestData sends a list of these.
	/// </summary>
	public class InfoFriendForRequest
	{
		public InfoFriendForRequest()
		{
		}

		public string socialID { get; set; }
		public SocialSource source { get; set; }

	}

	public class FriendInfoRequestData : APIPayload
	{
		public FriendInfoRequestData()
		{
		}

		public List<InfoFriendForRequest> friendsInfo { get; set; }
	}

	public class SiegeSocialInfo
	{
		public SiegeSocialInfo()
		{
		}

		public string socialID { get; set; }
		public SocialSource source { get; set; }
		public string gameName { get; set; }
		public string publicProfileId { get; set; }
	}

	public class SiegeSocialDataPayload : APIPayload
	{
		public SiegeSocialDataPayload()
		{
		}

		private List<SiegeSocialInfo> socialInfo{ get; set; }
	}

	/// <summary>
	/// Returned on its own and also nested in the battle reward, chest, tier bundle, upgrade and
	/// generic reward payloads.
	/// </summary>
	public class AchievementReportPayload : APIPlayerPayload
	{
		public AchievementReportPayload()
		{
		}

		public bool Succeeded { get; set; }
		public AchievementId AchievementId { get; set; }
		public bool JustCompleted { get; set; }
		public int GoldReward { get; set; }
		public int GemReward { get; set; }
		public bool NewProgress { get; set; }
		public int Increment { get; set; }
	}

	public class CraftingPayload : APIPlayerPayload
	{
		public CraftingPayload()
		{
		}

		public bool Succeeded { get; set; }

		public CraftingType CraftType { get; set; }
		public CardRewardObject cardAward { get; set; }
		public int CardsSalvaged { get; set; }
		public int DustGained { get; set; }
		public int DustConsumed { get; set; }
		public int GoldConsumed { get; set; }
		public int UniversalCardsConsumbed { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Holds the Google purchase data and signature and the Apple receipt side by side, with
	/// platform kept as a plain string.
	/// </summary>
	public class IAPVerifyInfo
	{
		public IAPVerifyInfo()
		{
		}

		public string id { get; set; }

		public string playerId { get; set; }

		public string playerPublicId { get; set; }

		public string iapID { get; set; }

		public string googlePurchaseData { get; set; }

		public string googleSignature { get; set; }

		public string appleReceipt { get; set; }

		public string platform { get; set; }

		public bool sandbox { get; set; }

		public DateTime ts { get; set; }

		public string transactionID { get; set; }
		public string currencyCode { get; set; }
		public double localizedPrice { get; set; }
		public string build { get; set; }
		public string payload { get; set; }
	}

	public class BattleTokenPayload : APIPayload
	{
		public BattleTokenPayload()
		{
		}

		public string battleToken { get; set; }

		public int increaseRangeRequestInterval { get; set; }

		public bool isCancelable { get; set; }

		/// <summary>
		/// Where the battle relay for this token listens. A payload made from the login's active
		/// battle token alone has neither.
		/// </summary>
		public string relayAddress { get; set; }

		/// <summary>
		/// Paired with relayAddress; it stays 0 when not set, because that is the int default.
		/// </summary>
		public int relayPort { get; set; }
	}

	public class ProcessActionQueuePayload : APIPlayerPayload
	{
		public ProcessActionQueuePayload()
		{
		}

		public List<ProcessedAction> ProcessedActions { get; set; }

	}

	public class RemoveInboxMessagePayload : GenericRewardPayload
	{
		public RemoveInboxMessagePayload()
		{
		}

		public bool Succeeded { get; set; }
		public string ErrorMessage { get; set; }
	}

	/// <summary>
	/// Returned in lists by both LoginPayload and ProcessActionQueuePayload.
	/// </summary>
	public class ProcessedAction
	{
		public ProcessedAction()
		{
		}

		public int donationGoldReward { get; set; }

		public int donationXPReward { get; set; }

		public string donationRequestID { get; set; }
	}

	/// <summary>
	/// Does not derive from APIPayload, so ToString returns the default type name rather than JSON.
	/// </summary>
	public class ReplayDisplayPayload
	{
		public ReplayDisplayPayload()
		{
		}

		public string ShareMessage { get; set; }
		public string P1DisplayName { get; set; }
		public string P1ClanName { get; set; }
		public string P2DisplayName { get; set; }
		public string P2ClanName { get; set; }
		public int P1ClanBackground { get; set; }
		public int P1ClanBorder { get; set; }
		public int P1ClanIcon { get; set; }
		public int P2ClanBackground { get; set; }
		public int P2ClanBorder { get; set; }
		public int P2ClanIcon { get; set; }
	}

	public class FriendlyBattleMessagePayload
	{
		public FriendlyBattleMessagePayload()
		{
		}

		public string ChallengeText { get; set; }
		public int InitiatorVictoryPoints { get; set; }
		public int InitiatorTier { get; set; }
	}

	public class UseChinaRoutePayload : APIPayload
	{
		public UseChinaRoutePayload()
		{
		}

		public bool UseChinaRoute { get; set; }
	}

	public class CurrentChallengesPayload : APIPayload
	{
		public CurrentChallengesPayload()
		{
		}

		public string challengeRulesHash { get; set; }
		public int minPlayerLevel { get; set; }
		public List<ChallengeRule> Challenges { get; set; }

		/// <summary>
		/// Scans linearly and returns the first ChallengeRule whose Id equals challengeID under
		/// ordinal, case-sensitive comparison, or null if none match. Duplicate ids resolve to the
		/// earliest entry, and a null Challenges list throws NullReferenceException at the foreach.
		/// </summary>
		public ChallengeRule FindChallenge( string challengeID )
		{
			foreach( ChallengeRule cr in Challenges )
			{
				if ( cr.Id == challengeID )
					return cr;
			}

			return null;
		}
	}

	public class GenericResultPayload : APIPayload
	{
		public GenericResultPayload()
		{
		}

		public bool Succeeded { get; set; }

		public string ErrorMessage { get; set; }
	}

	public class CardOfTheDayPayload : APIPayload
	{
		public CardOfTheDayPayload()
		{
		}

		/// <summary>
		/// A public field, which Json.NET serializes just like the properties.
		/// </summary>
		public int CardOfTheDay;
		/// <summary>
		/// Starts as an array of three zeros until values are assigned.
		/// </summary>
		public int[] CardsToVoteForTomorrow = new int[3];
		public DateTime TimeStamp;
	}
}
