/*
 * Drives the logged-in player's session. Login sends the device key; LoggedIn stores the session
 * and player, then sends three rules requests at once, and GameMaster finishes loading the menu
 * scene only after all three have answered. BuildUI builds the menus, shows pending processed
 * actions, and then either rejoins an active battle or checks for the tutorial fight. Player edits
 * are first checked against the local Player, then sent to the server; RefreshRemotePlayer
 * installs players that replies return. Update asks for a new card of the day once its running
 * clock reaches a new date, and clan chat runs as a chain of polls, each live answer opening the
 * next.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Owns the logged-in player: logs in, loads the rules, builds the menus, and sends the
    /// player's changes to the server, taking the server's player back as the truth.
    /// LocalPlayerModelCoordinator overrides the edits to apply the shared Player rules offline.
    /// </summary>
    public class PlayerModelCoordinator : MonoBehaviour
    {
        /// <summary>
        /// GotClanMessages keeps only the newest 200 messages by date and drops the oldest beyond
        /// that.
        /// </summary>
        private const int MaxClanMessages = 200;
        /// <summary>
        /// Seconds after which an unanswered poll counts as gone, so ConnectClanChat may open
        /// another.
        /// </summary>
        private const float ClanChatPollLifetime = 30f;
        /// <summary>
        /// Seconds Update waits after sending a card of the day request before it may send another.
        /// </summary>
        private const float CardOfTheDayRetryInterval = 60f;

        public Player player;
        /// <summary>
        /// Set by LoggedIn and saved to PlayerPrefs. Requests such as ProcessActionQueueWebRequest
        /// put it in their URL.
        /// </summary>
        public string sessionToken;
        public LoginState loginState;
        public UIFactory uiFactory;
        public MainMenuUI mainMenu;
        public GameplayUI gameplayUI;
        public TutorialUI tutorialUI;
        /// <summary>
        /// If the inspector leaves this unset, Awake falls back to a provider component on the same
        /// object.
        /// </summary>
        public IPlayerModelProvider playerModelProvider;

        /// <summary>
        /// True when login reported an active battle to rejoin.
        /// </summary>
        public bool isReJoiningBattle;
        public int selectedRuneId;

        public Clan playerClan;
        public List<ClanMessage> clanMessages = new List<ClanMessage>();
        /// <summary>
        /// Each event starts with an empty delegate, so it can be raised without a null check.
        /// </summary>
        public event Action<List<ClanMessage>> OnClanMessagesReceived = delegate { };

        public CardOfTheDayPayload cardOfTheDayInfo;
        public event Action<CardOfTheDayPayload> OnCardOfTheDayChanged = delegate { };
        public event Action<CardOfTheDayPayload> OnCardOfTheDayRefreshed = delegate { };

        /// <summary>
        /// Kept from login until BuildMenus uses it once.
        /// </summary>
        private string rejoinBattleToken;
        /// <summary>
        /// Kept until the menus exist, because ShowProcessedActions does nothing without an active
        /// main menu.
        /// </summary>
        private List<ProcessedAction> pendingProcessedActions;
        /// <summary>
        /// Each rules callback sets its own flag. LoggedIn resets all three before sending the
        /// requests.
        /// </summary>
        private bool gotMetaRules;
        private bool gotBattleRules;
        private bool gotChallengeRules;

        /// <summary>
        /// True while a poll is believed open. clanChatConnectedAt records when it opened, in
        /// realtimeSinceStartup seconds.
        /// </summary>
        private bool clanChatConnected;
        private float clanChatConnectedAt;
        private Coroutine clanChatRetry;

        /// <summary>
        /// The realtimeSinceStartup value when the last card payload arrived; cardOfTheDayTime runs
        /// its clock from here.
        /// </summary>
        private float cardOfTheDayReceivedAt;
        /// <summary>
        /// Blocks further requests until GotCardOfTheDay clears it.
        /// </summary>
        private bool cardOfTheDayRequestPending;
        private float nextCardOfTheDayCheck;

        /// <summary>
        /// The card of the day's clock: the server time of the last card of the day, run on in real
        /// time, so its date is the card's day.
        /// </summary>
        public DateTime cardOfTheDayTime
        {
            get
            {
                if (cardOfTheDayInfo == null)
                {
                    // Before any card has arrived, falls back to GameMaster's client time, or to
                    // the system UTC clock if there is no GameMaster.
                    return GameMaster.instance != null ? GameMaster.instance.ClientTimeUTC() : DateTime.UtcNow;
                }
                // For example, a TimeStamp of 23:59:00 with 90 s elapsed since arrival gives
                // 00:00:30 on the next date.
                return cardOfTheDayInfo.TimeStamp + TimeSpan.FromSeconds(Time.realtimeSinceStartup - cardOfTheDayReceivedAt);
            }
        }

        protected virtual void Awake()
        {
            if (playerModelProvider == null)
            {
                playerModelProvider = GetComponent<IPlayerModelProvider>();
            }
        }

        protected virtual void Update()
        {
            // Polls only when logged in, online and with the menus built.
            if (loginState != LoginState.LoggedIn || mainMenu == null || GameMaster.instance == null || GameMaster.instance.offlineMode)
            {
                return;
            }
            // At most one request is in flight, and a new one waits for the retry time.
            if (cardOfTheDayRequestPending || Time.unscaledTime < nextCardOfTheDayCheck)
            {
                return;
            }
            // The check fires when no card has arrived yet, or when the running clock's date has
            // moved past the card's date, as in the midnight example above.
            if (cardOfTheDayInfo == null || cardOfTheDayTime.Date > cardOfTheDayInfo.TimeStamp.Date)
            {
                cardOfTheDayRequestPending = true;
                // GotCardOfTheDay clears the pending flag even for an empty reply. This time then
                // still holds the next request back, so a failing server is asked at most once a
                // minute.
                nextCardOfTheDayCheck = Time.unscaledTime + CardOfTheDayRetryInterval;
                new CardOfTheDayWebRequest().Send();
            }
        }

        // ---- Login and rules ----

        public void Login()
        {
            // Login runs only from NotLoggedIn; a call while logging in or already logged in does
            // nothing.
            if (loginState != LoginState.NotLoggedIn)
            {
                return;
            }
            loginState = LoginState.LoggingIn;
            // The splash bar climbs from 0.22 here through login and rules to 1 when the menus are
            // ready.
            ShowLoadProgress(0.22f, "Logging in");
            new LoginWebRequest().Send(GameMaster.instance.LoginKey);
        }

        public void LoggedIn(LoginPayload payload)
        {
            // A ban is checked before anything else. It resets the state and shows an alert whose
            // only button closes the app.
            if (payload != null && payload.banDays > 0)
            {
                loginState = LoginState.NotLoggedIn;
                ShowBan(payload.banDays);
                return;
            }
            // A reply with no player or no session token counts as a refused login.
            if (payload == null || payload.Player == null || string.IsNullOrEmpty(payload.sessionToken))
            {
                loginState = LoginState.NotLoggedIn;
                Debug.LogError("Login refused: " + (payload != null ? payload.LoginResult : "no reply"));
                WebAPIRequest.ShowServerErrorAlert(true);
                return;
            }

            sessionToken = payload.sessionToken;
            PlayerPrefs.SetString("lastKnownSessionToken", sessionToken);
            PlayerPrefs.Save();

            player = payload.Player;
            playerClan = payload.playerClan;
            GameMaster.CurrentEmoteSet = payload.currentEmoteSet;
            rejoinBattleToken = payload.activeBattleToken;
            // A non-empty active battle token means BuildMenus will load the battle instead of the
            // tutorial check.
            isReJoiningBattle = !string.IsNullOrEmpty(rejoinBattleToken);
            pendingProcessedActions = payload.processedActions;
            loginState = LoginState.LoggedIn;
            ShowLoadProgress(0.25f, "Logged in as " + player.PublicProfileID);

            GameMaster.instance.PlayerLoggedIn(player);

            // The three requests answer in any order, and each callback calls
            // FinishWhenRulesLoaded.
            gotMetaRules = gotBattleRules = gotChallengeRules = false;
            new MetaRulesWebRequest().Send(GotMetaRules);
            new CurrentBattleRulesWebRequest().Send(GotBattleRules);
            new CurrentChallengesWebRequest().Send(GotChallengeRules);
        }

        private void ShowBan(int banDays)
        {
            string title = ScriptLocalization.Get("BannedTitle");
            // Each localized string that comes back empty falls back to the English text.
            if (title == string.Empty)
            {
                title = "Account Suspended";
            }
            string text = ScriptLocalization.Get("BannedText");
            // The localized text is used as a format string, with the day count as argument 0.
            text = text == string.Empty ? "This account is suspended for " + banDays + " days." : string.Format(text, banDays);
            string button = ScriptLocalization.Get("OK");
            if (button == string.Empty)
            {
                button = "OK";
            }
            GameMaster.instance.ShowNativeAlert(title, text, button, GameMaster.instance.CloseApp);
        }

        private void GotMetaRules(MetaRuleset rules)
        {
            GameMaster.instance.GotMetaRules(rules);
            // The IAP manager is set up only after GameMaster has the meta rules.
            GameMaster.instance.SetupIAPManager();
            gotMetaRules = true;
            ShowLoadProgress(0.28f, "Got meta rules");
            FinishWhenRulesLoaded();
        }

        private void GotBattleRules(BattleRuleset rules)
        {
            GameMaster.instance.GotBattleRules(rules);
            gotBattleRules = true;
            ShowLoadProgress(0.31f, "Got battle rules");
            FinishWhenRulesLoaded();
        }

        private void GotChallengeRules(CurrentChallengesPayload challenges)
        {
            GameMaster.instance.GotCurrentChallengeRules(challenges);
            gotChallengeRules = true;
            ShowLoadProgress(0.34f, "Got challenge rules");
            FinishWhenRulesLoaded();
        }

        private void FinishWhenRulesLoaded()
        {
            // Only the last of the three callbacks to arrive finds every flag set. For example, if
            // battle, challenge and meta answer in that order, the first two calls return and the
            // meta call finishes loading.
            if (gotMetaRules && gotBattleRules && gotChallengeRules)
            {
                GameMaster.instance.FinishLoadingMenuScene();
            }
        }

        private static void ShowLoadProgress(float progress, string stage)
        {
            if (SplashLoadingUI.instance != null)
            {
                SplashLoadingUI.instance.ShowInitialLoad(progress, stage);
            }
        }

        // ---- Menus ----

        public void BuildUI()
        {
            StartCoroutine(BuildMenus());
        }

        private IEnumerator BuildMenus()
        {
            // Waits for the main menu factory coroutine before reading the menu object it created.
            yield return StartCoroutine(uiFactory.FactoryMainMenuUI(this));
            mainMenu = uiFactory.instantiatedMainMenuUI.GetComponent<MainMenuUI>();
            gameplayUI = uiFactory.FactoryGameUI();
            ShowLoadProgress(0.8f, "Menus built");

            tutorialUI = TutorialUI.instance;
            if (tutorialUI != null)
            {
                tutorialUI.RegisterPlayerModelCoordinator(this);
                tutorialUI.RegisterMainMenuUI(mainMenu, this);
            }
            if (SpriteManager.instance != null && !string.IsNullOrEmpty(GameMaster.CurrentEmoteSet))
            {
                SpriteManager.instance.SetCurrentEmoteSet(GameMaster.CurrentEmoteSet);
            }

            // The menu is activated before the pending actions are shown, because
            // ShowProcessedActions returns early unless the main menu is active and enabled. The
            // list is then cleared, so it is shown only once.
            mainMenu.OnMenuSceneActivated(true);
            GameMaster.instance.menuSceneActivated();
            ShowProcessedActions(pendingProcessedActions);
            pendingProcessedActions = null;

            if (SocialManager.instance != null)
            {
                SocialManager.instance.Initialize();
            }
            if (NotificationManager.instance != null)
            {
                NotificationManager.instance.Initialize();
            }

            ShowLoadProgress(1f, "Main menu ready");
            GameMaster.RecordInteractibleDeviceEvent();

            if (!string.IsNullOrEmpty(rejoinBattleToken))
            {
                string token = rejoinBattleToken;
                // The token is cleared before the battle loads, so a second BuildMenus call cannot
                // rejoin the same battle again.
                rejoinBattleToken = null;
                GameMaster.instance.LoadBattleRelayScene(false, new BattleTokenPayload { battleToken = token });
            }
            else if (tutorialUI != null)
            {
                // The tutorial fight is checked only when there is no battle to rejoin.
                tutorialUI.CheckForTutorialFight();
            }
        }

        /// <summary>
        /// Takes the server's player (or a locally changed one) as the current player and redraws
        /// the menus. A missing player, as in a failed reply, leaves the current one.
        /// </summary>
        public void RefreshRemotePlayer(Player newPlayer)
        {
            if (newPlayer == null)
            {
                return;
            }
            player = newPlayer;
            // A player with no clan id also loses the cached clan.
            if (string.IsNullOrEmpty(player.ClanID))
            {
                playerClan = null;
            }
            if (mainMenu != null)
            {
                mainMenu.RefreshUIs();
            }
        }

        /// <summary>
        /// Gold and experience other players earned this one (clan donations), counted into the
        /// header from the totals it shows, before the player that holds them is taken.
        /// </summary>
        public void ShowProcessedActions(List<ProcessedAction> actions)
        {
            // When the menu is hidden or not yet built, these rewards are not counted into the
            // header at all.
            if (actions == null || mainMenu == null || !mainMenu.isActiveAndEnabled)
            {
                return;
            }
            // For example, actions worth 10 gold and 5 XP plus 20 gold and 0 XP add 30 gold and 5
            // XP to the header.
            int gold = actions.Sum(a => a.donationGoldReward);
            int xp = actions.Sum(a => a.donationXPReward);
            if (gold > 0 || xp > 0)
            {
                // Gold goes in the first slot of AddHeaderStats and XP in the third.
                mainMenu.AddHeaderStats(gold, 0, xp, 0, 0, Vector3.zero);
            }
        }

        /// <summary>
        /// Completed achievements' gold and gems are counted into the header from the totals it
        /// shows, so callers report them before the player that holds them is taken.
        /// </summary>
        public void ReportAchievements(List<AchievementReportPayload> achievements)
        {
            if (achievements == null)
            {
                return;
            }
            foreach (AchievementReportPayload achievement in achievements)
            {
                // Null or failed entries are skipped.
                if (achievement == null || !achievement.Succeeded)
                {
                    continue;
                }
                // Progress is passed to SocialManager on any new progress. The header counts
                // rewards only when the achievement was just completed with gold or gems and the
                // menu is showing.
                if (SocialManager.instance != null && achievement.NewProgress)
                {
                    SocialManager.instance.ReportAchievmenetProgress(achievement);
                }
                if (achievement.JustCompleted && (achievement.GoldReward > 0 || achievement.GemReward > 0) && mainMenu != null && mainMenu.isActiveAndEnabled)
                {
                    mainMenu.AddHeaderStats(achievement.GoldReward, achievement.GemReward, 0, 0, 0, Vector3.zero);
                }
            }
        }

        public PlayerProfile GetPlayerProfile()
        {
            return player.GetPlayerProfile(GameMaster.instance.MetaRuleset);
        }

        public void PlayAppropriateTrainer()
        {
            GameMaster.instance.PlayTrainer(player.PlayerProgress.Tier);
        }

        // ---- Player edits ----

        public virtual void SetPlayerName(string newName)
        {
            new SetNameWebRequest().Send(newName);
        }

        public void PlayerNameUpdated(Player updatedPlayer, string newName)
        {
            PlayerPrefs.SetString("Username", newName);
            if (mainMenu != null)
            {
                mainMenu.RefreshUIs();
            }
            // The clan is told of the new name only when both the cached clan and the updated
            // player show a clan.
            if (playerClan != null && !string.IsNullOrEmpty(updatedPlayer.ClanID))
            {
                SendClanMessage(Clan.GeneratePlayerUpdateMessage(updatedPlayer));
            }
        }

        /// <summary>
        /// Switches at once on this device; online the server's reply then confirms or undoes it.
        /// </summary>
        public void SwitchDeck(int deckIndex)
        {
            // If Player.SwitchDeck rejects the index, nothing changes, either locally or on the
            // server.
            if (!player.SwitchDeck(deckIndex))
            {
                return;
            }
            // Passes the same player back in only to redraw the menus.
            RefreshRemotePlayer(player);
            // Offline, the local switch is final.
            if (!GameMaster.instance.offlineMode)
            {
                new SwitchDeckWebRequest().Send(deckIndex);
            }
        }

        public virtual void SwapCardForCard(int newCardId, int cardIndex)
        {
            // The swap is applied to the current deck locally first. If the deck rejects it, no
            // request is sent.
            if (!player.Decks[player.CurrentDeck].SwapCardForCard(newCardId, cardIndex))
            {
                return;
            }
            new SwapCardWebRequest().Send(newCardId, cardIndex);
        }

        public virtual void SwapTroop(int troopCardId, int troopIndex)
        {
            if (!player.Decks[player.CurrentDeck].SwapTroop(troopCardId, troopIndex))
            {
                return;
            }
            new SwapTroopWebRequest().Send(troopCardId, troopIndex);
        }

        /// <summary>
        /// Only the local two-player setup hands out every card; online the server owns the
        /// collection.
        /// </summary>
        public virtual void AddAllCards()
        {
            Debug.LogWarning("AddAllCards is only for the local two-player setup");
        }

        public virtual void LevelUpCard(int cardId, bool useGems)
        {
            new LevelUpCardWebRequest().Send(cardId, useGems);
        }

        public virtual void SetPlayerKingdom(KingdomId kingdomId)
        {
            new SetKingdomWebRequest().Send(kingdomId);
        }

        // ---- Device linking ----

        public void GotDeviceLinkString(string linkString)
        {
            string title = ScriptLocalization.Get("DeviceLinkTitle");
            if (title == string.Empty)
            {
                title = "Link a Device";
            }
            string text = ScriptLocalization.Get("DeviceLinkCode");
            // The localized text is used as a format string, with the link code as argument 0.
            text = text == string.Empty ? "Enter this code on your other device: " + linkString : string.Format(text, linkString);
            InfoPopupUI.instance.ShowInfo(text, title);
        }

        public void GotDeviceLinkError()
        {
            string title = ScriptLocalization.Get("GenericProblemHeader");
            if (title == string.Empty)
            {
                title = "Problem";
            }
            string text = ScriptLocalization.Get("DeviceLinkError");
            if (text == string.Empty)
            {
                text = "That code did not link a device. Check it and try again.";
            }
            InfoPopupUI.instance.ShowInfo(text, title);
        }

        // ---- Card of the day ----

        public void GotCardOfTheDay(CardOfTheDayPayload payload)
        {
            // Cleared even for an empty reply, so Update may ask again once the retry time passes.
            cardOfTheDayRequestPending = false;
            if (payload == null)
            {
                return;
            }
            // The card counts as changed if it is the first one, a different card, or the same
            // card on a different date. The same card on two days in a row still counts as
            // changed.
            bool changed = cardOfTheDayInfo == null || cardOfTheDayInfo.CardOfTheDay != payload.CardOfTheDay || cardOfTheDayInfo.TimeStamp.Date != payload.TimeStamp.Date;
            cardOfTheDayInfo = payload;
            cardOfTheDayReceivedAt = Time.realtimeSinceStartup;
            // Refreshed fires on every reply; Changed fires only when the card or its date
            // differs.
            OnCardOfTheDayRefreshed(payload);
            if (changed)
            {
                OnCardOfTheDayChanged(payload);
            }
        }

        // ---- Clan chat ----

        /// <summary>
        /// Opens the clan chat poll unless one is open; a poll not answered within its lifetime
        /// counts as closed.
        /// </summary>
        public void ConnectClanChat()
        {
            if (GameMaster.instance.offlineMode || player == null || string.IsNullOrEmpty(player.ClanID))
            {
                // Offline, or with no clan, the poll is marked closed and none is opened.
                clanChatConnected = false;
                return;
            }
            // For example, a poll opened 10 s ago is left alone, while one opened 31 s ago is
            // treated as lost and reopened.
            if (clanChatConnected && Time.realtimeSinceStartup - clanChatConnectedAt < ClanChatPollLifetime)
            {
                return;
            }
            clanChatConnected = true;
            clanChatConnectedAt = Time.realtimeSinceStartup;
            new JoinClanChatWebRequest().Send();
        }

        public void RetryClanConnectInSeconds(float seconds)
        {
            // Marks the poll closed so the delayed ConnectClanChat opens a new one. Any earlier
            // pending retry is stopped, so only one retry fires.
            clanChatConnected = false;
            if (clanChatRetry != null)
            {
                StopCoroutine(clanChatRetry);
            }
            clanChatRetry = StartCoroutine(ConnectClanChatAfter(seconds));
        }

        private IEnumerator ConnectClanChatAfter(float seconds)
        {
            yield return new WaitForSecondsRealtime(seconds);
            clanChatRetry = null;
            ConnectClanChat();
        }

        public void GetOldClanMessages()
        {
            if (GameMaster.instance.offlineMode || player == null || string.IsNullOrEmpty(player.ClanID))
            {
                return;
            }
            new ClanChatHistoryWebRequest().Send();
        }

        public string LastClanMessageId()
        {
            // Scans from the newest end and skips messages with no id. An empty list, or one with
            // no ids, gives an empty string.
            for (int i = clanMessages.Count - 1; i >= 0; i--)
            {
                if (!string.IsNullOrEmpty(clanMessages[i].id))
                {
                    return clanMessages[i].id;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Merges messages into clanMessages in date order, each id once. A poll's answer opens the
        /// next poll.
        /// </summary>
        public void GotClanMessages(ClanChatPayload payload, bool historical)
        {
            List<ClanMessage> received = new List<ClanMessage>();
            if (payload != null && payload.chatMessages != null)
            {
                foreach (ClanMessage message in payload.chatMessages)
                {
                    // Removes duplicates by id. Messages without an id are never treated as
                    // duplicates.
                    if (message == null || (!string.IsNullOrEmpty(message.id) && clanMessages.Exists(m => m.id == message.id)))
                    {
                        continue;
                    }
                    message.isHistoricalMessage = historical;
                    received.Add(message);
                }
            }

            if (received.Count > 0)
            {
                clanMessages.AddRange(received);
                clanMessages.Sort((a, b) => a.Date.CompareTo(b.Date));
                if (clanMessages.Count > MaxClanMessages)
                {
                    // For example, 195 stored messages plus 10 new ones makes 205, so the 5 oldest
                    // are removed.
                    clanMessages.RemoveRange(0, clanMessages.Count - MaxClanMessages);
                }
                // Listeners receive only the newly accepted messages, not the whole list.
                OnClanMessagesReceived(received);
            }

            if (!historical)
            {
                ActOnClanMessages(received);
                // The poll is marked closed before reconnecting. Otherwise the lifetime check in
                // ConnectClanChat would still see it as open and skip the next poll.
                clanChatConnected = false;
                ConnectClanChat();
            }
        }

        /// <summary>
        /// What members did to the clan: the player put out of it, or leaving it, loses the clan
        /// and sees the clan browser; any other change to the clan or its members fetches the clan
        /// again, and a rune contribution the player too (its rune points and clan rune levels).
        /// </summary>
        private void ActOnClanMessages(List<ClanMessage> messages)
        {
            bool clanChanged = false;
            foreach (ClanMessage message in messages)
            {
                switch (message.messageType)
                {
                    case ClanMessageType.KickPlayer:
                    case ClanMessageType.LeaveClan:
                        // For a kick, the leaver is the affected player; for leaving, it is the
                        // player who sent the message.
                        string leaverId = message.messageType == ClanMessageType.KickPlayer ? message.affectedPlayerId : message.InitiatingPlayer;
                        if (leaverId == player.PublicProfileID)
                        {
                            LeftClan();
                            // Returns at once: the rest of the batch and the clan refresh no
                            // longer apply once the player is out of the clan.
                            return;
                        }
                        clanChanged = true;
                        break;
                    case ClanMessageType.ClanUpdated:
                    case ClanMessageType.PromotePlayer:
                    case ClanMessageType.DemotePlayer:
                        clanChanged = true;
                        break;
                    case ClanMessageType.SpendRunePoints:
                        // Asks the server to apply queued actions. Its reply installs the updated
                        // player, including rune points and rune levels.
                        new ProcessActionQueueWebRequest().Send();
                        clanChanged = true;
                        break;
                }
            }
            if (clanChanged)
            {
                // Makes one clan refresh for the whole batch, however many messages changed the
                // clan.
                RefreshClan(ClanRefreshed);
            }
        }

        private void LeftClan()
        {
            player.ClanID = null;
            player.ClanName = null;
            playerClan = null;
            clanMessages.Clear();
            if (mainMenu != null)
            {
                mainMenu.clanScreen.ShowHomeScreen();
            }
        }

        /// <summary>
        /// Fetches the player's clan again and keeps it; then hands on the clan's info, or null
        /// when it did not come.
        /// </summary>
        public void RefreshClan(Action<ClanInfoPayload> then)
        {
            new ClanInfoWebRequest().Send(player.ClanID, payload =>
            {
                // The reply is kept only if it is for the player's current clan, so a reply that
                // arrives after leaving or switching clans is not cached.
                if (payload != null && payload.clan.id == player.ClanID)
                {
                    playerClan = payload.clan;
                }
                // The callback runs even when the payload is null.
                then(payload);
            }, 3);
        }

        private void ClanRefreshed(ClanInfoPayload payload)
        {
            if (payload == null || mainMenu == null)
            {
                return;
            }
            ClanUI clanScreen = mainMenu.clanScreen;
            clanScreen.RefreshUI();
            // The clan info panel is refreshed only while it is visible.
            if (clanScreen.clanInfo.gameObject.activeSelf)
            {
                clanScreen.clanInfo.RefreshUI(payload);
            }
        }

        /// <summary>
        /// Fills in what the Clan message builders leave to the sender (clan, sender, rank, name,
        /// date and a chat id) and posts the message.
        /// </summary>
        public void SendClanMessage(ClanMessage message)
        {
            if (GameMaster.instance.offlineMode || player == null || string.IsNullOrEmpty(player.ClanID))
            {
                return;
            }
            message.ClanId = player.ClanID;
            message.InitiatingPlayer = player.PublicProfileID;
            message.PlayerName = player.DisplayName;
            ClanRank rank;
            // The rank is set only when the player is found among the cached clan's members.
            if (playerClan != null && player.PublicProfileID != null && playerClan.Members.TryGetValue(player.PublicProfileID, out rank))
            {
                message.InitiatingPlayerRank = rank;
            }
            message.Date = GameMaster.instance.ClientTimeUTC();
            // An existing chat id is kept, so a message object sent twice keeps the same id.
            if (string.IsNullOrEmpty(message.chatGUID))
            {
                message.chatGUID = Guid.NewGuid().ToString();
            }
            new SendClanMessageWebRequest().Send(message);
        }

        public void SendInviteMessage(Player invitingPlayer, string publicProfileId)
        {
            if (playerClan == null)
            {
                return;
            }
            ClanMessage message = playerClan.GenerateInvitePlayerMessage(invitingPlayer, publicProfileId);
            message.TargetPlayerId = publicProfileId;
            SendClanMessage(message);
        }

        /// <summary>
        /// Shares a friendly battle between two clan members in the clan chat, shown like a replay
        /// a player shares from ReplayUI.
        /// </summary>
        public void SendFriendlyBattleReplay(string matchGUID, PlayerProfile[] playerProfiles)
        {
            // Needs at least two profiles: entry 0 fills the P1 fields and entry 1 fills the P2
            // fields.
            ReplayDisplayPayload display = new ReplayDisplayPayload()
            {
                ShareMessage = string.Empty,
                P1DisplayName = playerProfiles[0].DisplayName,
                P2DisplayName = playerProfiles[1].DisplayName,
                P1ClanName = playerProfiles[0].ClanName,
                P2ClanName = playerProfiles[1].ClanName,
                P1ClanBackground = playerProfiles[0].ClanBackground,
                P1ClanBorder = playerProfiles[0].ClanBorder,
                P1ClanIcon = playerProfiles[0].ClanIcon,
                P2ClanBackground = playerProfiles[1].ClanBackground,
                P2ClanBorder = playerProfiles[1].ClanBorder,
                P2ClanIcon = playerProfiles[1].ClanIcon
            };

            // The replay id travels in its own field, and the display details go as JSON in the
            // message text.
            SendClanMessage(new ClanMessage()
            {
                messageType = ClanMessageType.ShareReplay,
                ReplayID = matchGUID,
                MessageText = JsonConvert.SerializeObject(display)
            });
        }
    }
}
