/*
 * Claims the server's reward for a finished match and spreads the result over the client. When the
 * current coordinator is a BattleRelayGameCoordinator, it gets the results, and any challenge
 * state and chest currency are staged. The handler then may send a friendly-battle replay and
 * clears the friendly flag. It also marks a pending tier animation before reporting achievements
 * and refreshing the player. The profiles and match GUID stored by Send are used only in the
 * handler.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Dalvodor.Siege.Game
{
    public class MatchRewardWebRequest : WebAPIRequest
    {
        PlayerProfile[] playerProfiles;
    	string mGUID = string.Empty;

        public MatchRewardWebRequest()
        {
            
        }

        public void Send(string matchBracket, string matchGUID, PlayerProfile[] playerProfiles)
        {
			mGUID = matchGUID;
			this.playerProfiles = playerProfiles;
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/getmatchreward/{1}/{2}", GameMaster.instance.pmc.sessionToken, matchBracket, matchGUID), HTTPMethods.Get, onRequestFinished, REQUEST_TIMEOUT_LIMIT, REQUEST_LIFETIME);
            SendRequest();
        }
        
            
        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
			var serverResult = JsonConvert.DeserializeObject<PlayerBattleRewardPayload>(resp.DataAsText);
            
			// Outside a relay battle this block is skipped, but the replay, tier and refresh steps
			// after it still run.
			BattleRelayGameCoordinator c = GameCoordinator.instance as BattleRelayGameCoordinator;
			if (c != null)
			{
				// A win with 0 victory points is reported through WebTraceMessage only for
				// ordinary battles, since friendly battles and challenges are excluded.
				if (c.ClientWonBattle() && serverResult.VictoryPoints == 0 && !GameMaster.instance.inFriendlyBattle && !GameMaster.instance.latestBattleRequestIsChallenge)
				{
					WebTraceMessage traceMessage = new WebTraceMessage();
					traceMessage.Send("Client: Empty Match Rewards", String.Format("Client thought they won match {0} but got 0 victory points.", mGUID));
				}

				c.BattleResultsFromServer(serverResult);

				// This is assigned even when ChallengeRewards is null, so the earlier pending
				// reward is cleared in that case.
				ChallengeProgressUI.pendingOneTimeReward = serverResult.ChallengeRewards;
				// The run is over: the menu comes back on the challenge's page, with its chest.
				if (serverResult.ChallengeCompleted)
				{
					MainMenuUI.startingPage = MainMenuUI.ChallengesPage;
				}

				if (serverResult.ChallengeRewards != null && serverResult.ChallengeRewards.ChestPayloads != null)
				{
					foreach (ChestOpenPayload payload in serverResult.ChallengeRewards.ChestPayloads)
					{
						if (payload.Reward != null)
						{
							// Only positive gold and gem amounts from each challenge chest are
							// queued as header animations.
							if (payload.Reward.Gold > 0)
							{
								HeaderStatAnimationUI.instance.AddGoldDiff(payload.Reward.Gold);
							}
                            
							if (payload.Reward.Gems > 0)
							{   
								HeaderStatAnimationUI.instance.AddGemDiff(payload.Reward.Gems);
							}
						}
					}
				}
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            //Only record battle reply if we know BOTH players ClanId's and they are the same Clan.   
			if (GameMaster.instance.inFriendlyBattle && playerProfiles != null && playerProfiles.Length > 1 && pmc.playerClan != null && playerProfiles[0].ClanID == pmc.playerClan.id && playerProfiles[1].ClanID == pmc.playerClan.id)
			{
				// The replay is sent only with at least two profiles whose ClanID both match the
				// local player's clan.
				pmc.SendFriendlyBattleReplay(mGUID, playerProfiles);
			}

			// The flag is reset after both the trace check and the replay check have read it, and
			// before the refresh.
			GameMaster.instance.inFriendlyBattle = false;
	    	
			if (serverResult.TierChanged)
			{
				TierUI.tierChangeAnimationPending = true;
				// The previous tier is read before RefreshRemotePlayer, so it holds the tier from
				// before this match.
				TierUI.PreviousTier = pmc.player.PlayerProgress.Tier;

			}
            pmc.ReportAchievements(serverResult.achievementPayloads);
            pmc.RefreshRemotePlayer(serverResult.Player);
        }
    }
}
