/*
 * Runs the player's clan hub from the coordinator's clan data and message list. While enabled, it
 * listens for incoming clan messages: each batch is scanned for friendly battle messages, then the
 * chat is rebuilt from scratch if the hub is visible. A friendly battle challenge is a clan
 * message with a JSON payload and no target id. Later messages that point at it by
 * targetClanMessageId end it, and the players involved then ask the server for a battle token
 * before the relay scene loads. GameMaster.inFriendlyBattle and the static FriendlyBattlePending
 * carry that state across screens, and clan info requests share ClanEntryUI's outstanding-request
 * flag.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The player's clan: banner, chat with the card requests and shared replays in it, the clan
    /// chest, the card request and friendly battle buttons.
    /// </summary>
    public class ClanHubUI : MonoBehaviour
    {
        /// <summary>
        /// Set while the rune selection for a friendly battle is open.
        /// </summary>
        public static bool FriendlyBattlePending { get; set; }

        public TextMeshProUGUI clanNameLabel;
        public TextMeshProUGUI clanScoreLabel;
        public TextMeshProUGUI membersLabel;
        public Image border;
        public Image background;
        public Image icon;
        public RectTransform chatContainer;
        public GameObject chatMessagePrefab;
        public DonationRequestMessageUI donationRequestPrefab;
        public SharedReplayMessageUI sharedReplayPrefab;
        public InputField chatInput;
        public ClanChestUI clanChestUI;
        public ClanReplayPopupUI replayPopup;
        public GameObject friendlyBattleWaitingDisplay;

        public DonationSelectionUI donationSelectionUI { get; set; }
        /// <summary>
        /// True from sending a challenge until it is cancelled or the challenger learns it was
        /// taken. While true, the player can neither send a new challenge nor accept another.
        /// </summary>
        public bool waitingForFriendlyBattle { get; set; }

        private PlayerModelCoordinator pmc;
        private readonly List<GameObject> chatEntries = new List<GameObject>();
        /// <summary>
        /// The other member's open challenge shown on the friendly battle panel, or null when there
        /// is none.
        /// </summary>
        private ClanMessage friendlyBattleChallenge;

        /// <summary>
        /// The handler is added in OnEnable and removed in OnDisable through the same pmc field, so
        /// it is removed from the coordinator it was added to.
        /// </summary>
        void OnEnable()
        {
            if (GameMaster.instance != null && GameMaster.instance.pmc != null)
            {
                pmc = GameMaster.instance.pmc;
                pmc.OnClanMessagesReceived += OnMessagesReceived;
            }
        }

        void OnDisable()
        {
            if (pmc != null)
            {
                pmc.OnClanMessagesReceived -= OnMessagesReceived;
            }
        }

        public void Show()
        {
            pmc = GameMaster.instance.pmc;
            gameObject.SetActive(true);
            // A challenge still under way keeps its waiting display when the hub reopens;
            // otherwise the waiting state is cleared.
            if (!GameMaster.instance.inFriendlyBattle)
            {
                waitingForFriendlyBattle = false;
                friendlyBattleWaitingDisplay.SetActive(false);
            }
            RefreshClanBanner();
            RebuildChat();
            RefreshFriendlyBattleChallenge();
        }

        public void RefreshClanBanner()
        {
            Clan clan = pmc.playerClan;
            // Without the loaded clan, only the clan name stored on the player is shown; score,
            // members and art keep their earlier values.
            if (clan == null)
            {
                clanNameLabel.text = pmc.player.ClanName;
                return;
            }
            clanNameLabel.text = clan.Name;
            clanScoreLabel.text = clan.Score.ToString("N0");
            membersLabel.text = clan.MemberCount.ToString();
            SpriteManager.instance.SetClanArt(clan, border, background, icon);
        }

        void OnMessagesReceived(List<ClanMessage> messages)
        {
            // Friendly battle messages are handled before the visibility check, so the challenge
            // state is updated even while the hub is hidden.
            foreach (ClanMessage message in messages)
            {
                if (message.messageType == ClanMessageType.FriendlyBattle)
                {
                    OnFriendlyBattleMessage(message);
                }
            }
            // A hidden hub skips the redraw; Show rebuilds the chat when the hub opens.
            if (gameObject.activeInHierarchy)
            {
                RebuildChat();
            }
        }

        void RebuildChat()
        {
            // Every entry is destroyed and recreated from pmc.clanMessages on each rebuild, so the
            // chat matches the full list.
            foreach (GameObject entry in chatEntries)
            {
                Destroy(entry);
            }
            chatEntries.Clear();

            // The first pass handles donation messages that point at a request and adds up their
            // TotalDonated per request id. For example, donations of 2 and 3 to request A give A a
            // total of 5.
            var donated = new Dictionary<string, int>();
            foreach (ClanMessage message in pmc.clanMessages)
            {
                if (message.messageType == ClanMessageType.DonationRequest && !string.IsNullOrEmpty(message.targetClanMessageId))
                {
                    int count;
                    donated.TryGetValue(message.targetClanMessageId, out count);
                    donated[message.targetClanMessageId] = count + message.TotalDonated;
                }
            }

            foreach (ClanMessage message in pmc.clanMessages)
            {
                if (message.messageType == ClanMessageType.DonationRequest)
                {
                    // Donations themselves get no chat line; only the request they point at is
                    // drawn.
                    if (!string.IsNullOrEmpty(message.targetClanMessageId))
                    {
                        continue;
                    }
                    int count;
                    // The summed count replaces the request's own total only when it is larger: a
                    // request reading 4 with donations summing to 5 shows 5, while one reading 6
                    // keeps 6. The message object itself is changed, so the raised total stays on
                    // it. A null id is looked up as the empty string.
                    if (donated.TryGetValue(message.id ?? string.Empty, out count) && count > message.TotalDonated)
                    {
                        message.TotalDonated = count;
                    }
                    DonationRequestMessageUI request = Instantiate(donationRequestPrefab, chatContainer);
                    request.transform.localScale = Vector3.one;
                    request.SetupItemData(new DonationRequestEntryData { Message = message, Clan = pmc.playerClan });
                    chatEntries.Add(request.gameObject);
                }
                else if (message.messageType == ClanMessageType.Chat || message.messageType == ClanMessageType.SystemNotification)
                {
                    GameObject line = Instantiate(chatMessagePrefab, chatContainer);
                    line.transform.localScale = Vector3.one;
                    // Chat lines are prefixed with the sender's name, and system notifications
                    // show the text alone. Message types not listed here, such as friendly
                    // battles, get no line.
                    string text = message.messageType == ClanMessageType.Chat ? message.PlayerName + ": " + message.MessageText : message.MessageText;
                    line.GetComponentInChildren<TextMeshProUGUI>().text = text;
                    chatEntries.Add(line);
                }
                else if (message.messageType == ClanMessageType.ShareReplay)
                {
                    SharedReplayMessageUI replay = Instantiate(sharedReplayPrefab, chatContainer);
                    replay.transform.localScale = Vector3.one;
                    replay.Initialize(message, replayPopup);
                    chatEntries.Add(replay.gameObject);
                }
            }
        }

        /// <summary>
        /// True when a replay of this match is already shared in the clan chat.
        /// </summary>
        public bool HasSharedReplay(string matchGUID)
        {
            // Falls back to GameMaster's coordinator, so this can be asked before the hub has been
            // enabled or shown.
            PlayerModelCoordinator coordinator = pmc != null ? pmc : GameMaster.instance.pmc;
            // Any ShareReplay message in the list whose ReplayID equals the given match id counts.
            return coordinator.clanMessages.Exists(message => message.messageType == ClanMessageType.ShareReplay && message.ReplayID == matchGUID);
        }

        public void OnSendChatPress()
        {
            // Input made only of whitespace counts as empty and is rejected with a warning.
            string text = chatInput.text.Trim();
            if (text.Length == 0)
            {
                pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("EmptyMessageWarning"), Color.white);
                return;
            }
            // The input is cleared as soon as the message is handed to the coordinator.
            pmc.SendClanMessage(new ClanMessage { messageType = ClanMessageType.Chat, MessageText = text });
            chatInput.text = string.Empty;
        }

        public void OnRequestCardPress()
        {
            donationSelectionUI.Show(pmc);
        }

        public void OnClanChestPress()
        {
            // The clan screen's chest view is passed as the callback, and it runs only when the
            // refresh returns a payload.
            RequestClanInfo(pmc.mainMenu.clanScreen.ShowChestInfo);
        }

        public void OnFriendlyBattlePress()
        {
            // A player with a challenge already out cannot start another.
            if (waitingForFriendlyBattle)
            {
                return;
            }
            // Raised while the rune selection is open; it is lowered when a rune is chosen or when
            // the player cancels.
            FriendlyBattlePending = true;
            pmc.mainMenu.runeSelectionUI.Show(true, () =>
            {
                FriendlyBattlePending = false;
                waitingForFriendlyBattle = true;
                friendlyBattleWaitingDisplay.SetActive(true);
                GameMaster.instance.inFriendlyBattle = true;
                // The challenge text is taken from the chat input when the rune is chosen. It is
                // sent as JSON in MessageText, together with the challenger's victory points and
                // tier, which the other members' panels display.
                pmc.SendClanMessage(new ClanMessage
                {
                    messageType = ClanMessageType.FriendlyBattle,
                    MessageText = JsonConvert.SerializeObject(new FriendlyBattleMessagePayload
                    {
                        ChallengeText = chatInput.text.Trim(),
                        InitiatorVictoryPoints = pmc.player.PlayerProgress.VictoryPoints,
                        InitiatorTier = pmc.player.PlayerProgress.Tier
                    })
                });
                chatInput.text = string.Empty;
            });
        }

        public void OnCancelFriendlyBattlePress()
        {
            FriendlyBattlePending = false;
            waitingForFriendlyBattle = false;
            friendlyBattleWaitingDisplay.SetActive(false);
            GameMaster.instance.inFriendlyBattle = false;
            // The challenge to withdraw is the player's own one with no target; if several exist,
            // FindLast picks the last in the list.
            ClanMessage challenge = pmc.clanMessages.FindLast(message => message.messageType == ClanMessageType.FriendlyBattle && message.targetClanMessageId == null && message.InitiatingPlayer == pmc.player.PublicProfileID);
            if (challenge != null)
            {
                // A friendly battle message holding only a target id withdraws the challenge;
                // members showing that challenge drop it when the message arrives.
                pmc.SendClanMessage(new ClanMessage { messageType = ClanMessageType.FriendlyBattle, targetClanMessageId = challenge.id });
            }
        }

        /// <summary>
        /// Takes the challenge shown on the friendly battle panel: once the rune is chosen the
        /// server gives the battle's token and tells the challenger.
        /// </summary>
        public void OnAcceptFriendlyBattlePress()
        {
            // There is nothing to accept without a shown challenge, and a player waiting on their
            // own challenge cannot take another.
            if (friendlyBattleChallenge == null || waitingForFriendlyBattle)
            {
                return;
            }
            // The id is copied before the selection opens, because incoming messages may replace
            // or clear friendlyBattleChallenge while the player picks a rune.
            string challengeId = friendlyBattleChallenge.id;
            FriendlyBattlePending = true;
            pmc.mainMenu.runeSelectionUI.Show(true, () =>
            {
                FriendlyBattlePending = false;
                friendlyBattleChallenge = null;
                RefreshFriendlyBattleChallenge();
                // The battle is joined with the challenge's id and pmc.selectedRuneId as the rune.
                new JoinBattleWebRequest().Send(challengeId, FriendlyBattleTokenReceived, pmc.selectedRuneId);
            });
        }

        /// <summary>
        /// Another member's challenge shows on the friendly battle panel until someone takes it
        /// or its challenger takes it back; the challenger, told its challenge was taken, asks
        /// for its token too.
        /// </summary>
        void OnFriendlyBattleMessage(ClanMessage message)
        {
            string playerId = pmc.player.PublicProfileID;
            // A message with no target id is a new challenge. The player's own challenge is not
            // shown back to them, and a challenge from another member replaces the one shown.
            if (message.targetClanMessageId == null)
            {
                if (message.InitiatingPlayer != playerId)
                {
                    friendlyBattleChallenge = message;
                    RefreshFriendlyBattleChallenge();
                }
                return;
            }
            // A targeted message naming the shown challenge, whether a withdrawal or a notice that
            // it was taken, removes it from the panel.
            if (friendlyBattleChallenge != null && friendlyBattleChallenge.id == message.targetClanMessageId)
            {
                friendlyBattleChallenge = null;
                RefreshFriendlyBattleChallenge();
            }
            // Only the player named by TargetPlayerId, and only while still waiting, asks for a
            // token, using the id of the challenge the message points at.
            if (message.TargetPlayerId == playerId && waitingForFriendlyBattle)
            {
                waitingForFriendlyBattle = false;
                friendlyBattleWaitingDisplay.SetActive(false);
                new JoinBattleWebRequest().Send(message.targetClanMessageId, FriendlyBattleTokenReceived, pmc.selectedRuneId);
            }
        }

        void FriendlyBattleTokenReceived(BattleTokenPayload payload)
        {
            // A null payload means no battle could be joined, so the friendly battle flag is
            // cleared and the player is told.
            if (payload == null)
            {
                GameMaster.instance.inFriendlyBattle = false;
                pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("FriendlyBattleUnavailable"), Color.white);
                return;
            }
            // The accepting player reaches here without having set the flag, so it is set here for
            // both sides before the relay scene loads.
            GameMaster.instance.inFriendlyBattle = true;
            GameMaster.instance.LoadBattleRelayScene(false, payload);
        }

        void RefreshFriendlyBattleChallenge()
        {
            // The panel lives on the clan screen rather than on the hub, so it changes even while
            // the hub is hidden.
            GameObject panel = pmc.mainMenu.clanScreen.friendlyBattleUI;
            panel.SetActive(friendlyBattleChallenge != null);
            if (friendlyBattleChallenge != null)
            {
                FriendlyBattleMessagePayload challenge = JsonConvert.DeserializeObject<FriendlyBattleMessagePayload>(friendlyBattleChallenge.MessageText);
                // Shows the name, the victory points and the one-based tier, then the challenge
                // text; a stored tier of 4 is shown as 5.
                panel.GetComponentInChildren<TextMeshProUGUI>(true).text = string.Format("{0} ({1}, {2}): {3}", friendlyBattleChallenge.PlayerName, challenge.InitiatorVictoryPoints, challenge.InitiatorTier + 1, challenge.ChallengeText);
            }
        }

        public void OnClanInfoPress()
        {
            RequestClanInfo(pmc.mainMenu.clanScreen.ShowClanInfo);
        }

        void RequestClanInfo(Action<ClanInfoPayload> show)
        {
            // Because the flag is shared with ClanEntryUI, a hub press is ignored while a browser
            // request is out, and the other way round. A player without a clan id sends no
            // request.
            if (ClanEntryUI.outstandingClanInfoRequest || string.IsNullOrEmpty(pmc.player.ClanID))
            {
                return;
            }
            ClanEntryUI.outstandingClanInfoRequest = true;
            pmc.RefreshClan(payload =>
            {
                if (payload == null)
                {
                    // A null payload clears the flag, so a later press can try again.
                    ClanEntryUI.outstandingClanInfoRequest = false;
                    return;
                }
                show(payload);
            });
        }
    }
}
