/*
 * Keeps the battle page's labels, chest slots and buttons in step with the player model held by
 * the PlayerModelCoordinator passed to Initialize. Initialize must run first, since every method
 * reads pmc and the slot flags are sized there. Update polls once per real second to tick the free
 * chest and unlocking chest timers. Button handlers open child screens, send web requests or start
 * a battle. When the victory reward overlay is still showing, Initialize hands this screen to it,
 * and EndVictoryRewardSequence later clears the sequence flags and resynchronizes every label with
 * the model.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The menu's battle page: the player's banner, victory points, rune points and champion
    /// chest, the four chest slots, the battle button and the ways into news, replays and the
    /// leaderboard. After a battle it plays the victory reward sequence.
    /// </summary>
    public class BattleScreenUI : MonoBehaviour
    {
        /// <summary>
        /// Rune points still flying to the counter in the reward sequence.
        /// </summary>
        public static int pendingRunePoints;

        public NewsUI newsUI;
        public ReplayUI replayPopup;
        public LeaderboardUI leaderboardUI;
        public BattleChestSlotUI[] chests;
        public RectTransform battleButtonContainer;
        public RectTransform runePointIcon;
        public RectTransform championChestShield;
        public TextMeshProUGUI victoryPointAmtLabel;
        public TextMeshProUGUI runePointAmtLabel;
        public TextMeshProUGUI championChestLabel;
        public TextMeshProUGUI playerNameLabel;
        public TextMeshProUGUI tierLabel;
        public TextMeshProUGUI freeChestLabel;
        public Image playerAvatar;
        public Image kingdomBanner;
        public GameObject newsNotification;
        /// <summary>
        /// Seconds the victory point label takes in DoVictoryPointChange to count from the old
        /// total to the new one.
        /// </summary>
        public float victoryPointCountDuration = 0.75f;

        /// <summary>
        /// Raised in Initialize when a reward sequence starts and lowered by
        /// EndVictoryRewardSequence; this class only writes it.
        /// </summary>
        public bool pendingHeaderUpdate { get; set; }

        private PlayerModelCoordinator pmc;
        /// <summary>
        /// While true, RefreshChampionChest reads the overlay's running shield count instead of the
        /// player's.
        /// </summary>
        private bool rewardSequenceRunning;
        /// <summary>
        /// Holds one flag per chest slot, telling whether the slot was shown as unlocking at its
        /// last refresh. The array is empty until Initialize sizes it to chests.Length, so
        /// InitializeChestSlot must not run before that.
        /// </summary>
        private bool[] slotWasUnlocking = new bool[0];
        /// <summary>
        /// Unscaled time at which Update next refreshes the timers.
        /// </summary>
        private float nextTimerUpdate;

        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            Player player = pmc.player;
            RefreshPlayerBanner();
            tierLabel.text = string.Format(ScriptLocalization.Get("TierNumber"), player.DisplayTier());
            victoryPointAmtLabel.text = player.PlayerProgress.VictoryPoints.ToString("N0");
            // Shown rune points are the season's points plus the permanent ones;
            // EndVictoryRewardSequence uses the same sum.
            RefreshRunePoints(player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints, false);
            // This runs before rewardSequenceRunning is set below, so on a fresh screen the label
            // starts from the player's own shield count.
            RefreshChampionChest(false);
            slotWasUnlocking = new bool[chests.Length];
            for (int i = 0; i < chests.Length; i++)
            {
                InitializeChestSlot(i, false);
            }
            SetNewsNotification();
            replayPopup.Initialize(pmc);

            // When mainMenu is null, no reward sequence plays.
            VictoryRewardUI victoryReward = pmc.mainMenu != null ? pmc.mainMenu.victoryRewardUI : null;
            if (victoryReward != null && victoryReward.visible)
            {
                rewardSequenceRunning = true;
                pendingHeaderUpdate = true;
                victoryReward.AnimateRewards(this);
            }
        }

        /// <summary>
        /// The player's name and kingdom banner, redrawn after a rename or a kingdom change.
        /// </summary>
        public void RefreshPlayerBanner()
        {
            Player player = pmc.player;
            playerNameLabel.text = player.GetDisplayName();
            // If there is no SpriteManager, or the kingdom index falls outside the banner list,
            // the current banner sprite stays in place.
            if (SpriteManager.instance != null && (int)player.CurrentKingdom >= 0 && (int)player.CurrentKingdom < SpriteManager.instance.kingdomBanners.Count)
            {
                kingdomBanner.sprite = SpriteManager.instance.kingdomBanners[(int)player.CurrentKingdom];
            }
        }

        void Update()
        {
            // Throttles to one pass per second of real time, so the timers keep ticking even when
            // Time.timeScale is 0. Nothing runs before Initialize sets pmc.
            if (pmc == null || Time.unscaledTime < nextTimerUpdate)
            {
                return;
            }
            nextTimerUpdate = Time.unscaledTime + 1f;
            RefreshFreeChest();
            ChestSlot[] slots = pmc.player.PlayerProgress.CurrentChests;
            // Only unlocking slots are redrawn. This updates their countdown text and lets
            // InitializeChestSlot notice the moment they become unlocked.
            for (int i = 0; i < chests.Length && i < slots.Length; i++)
            {
                if (slots[i] != null && slots[i].IsUnlocking)
                {
                    InitializeChestSlot(i, false);
                }
            }
        }

        public void SetNewsNotification()
        {
            newsNotification.SetActive(newsUI.hasNews || newsUI.hasCollectMessages);
        }

        public void SetPlayerAvatarSprite(Sprite sprite)
        {
            playerAvatar.sprite = sprite;
        }

        public void OpenLeaderboard()
        {
            leaderboardUI.Show(this);
        }

        public void OpenNews()
        {
            newsUI.Show(pmc);
        }

        public void OpenReplays()
        {
            replayPopup.Show();
        }

        public void InitializeChestSlot(int slotIndex, bool animate)
        {
            BattleChestSlotUI slot = chests[slotIndex];
            ChestSlot[] slots = pmc.player.PlayerProgress.CurrentChests;
            // A slot index beyond the model's chest array counts as an empty slot.
            ChestSlot chest = slotIndex < slots.Length ? slots[slotIndex] : null;
            slot.emptyDisplay.SetActive(chest == null);
            slot.chestUI.gameObject.SetActive(chest != null);
            if (chest == null)
            {
                slot.unlockingDisplay.SetActive(false);
                slot.readyDisplay.SetActive(false);
                slot.timeLabel.text = string.Empty;
                slotWasUnlocking[slotIndex] = false;
                // -1 marks that no chest model is shown, so the rarity comparison below rebuilds
                // the model when a chest lands here.
                slot.shownRarity = -1;
                return;
            }

            // The chest model is rebuilt only when asked to animate, or when the chest's rarity or
            // tier differs from what the slot shows. ReplaceChestUI returns the new object, which
            // must be stored back in slot.chestUI.
            if (animate || slot.shownRarity != chest.Rarity || slot.shownTier != chest.Tier)
            {
                slot.chestUI = SpriteManager.instance.ReplaceChestUI(chest.Rarity, chest.Tier, slot.chestUI);
                slot.shownRarity = chest.Rarity;
                slot.shownTier = chest.Tier;
            }
            DateTime now = GameMaster.instance.ClientTimeUTC();
            bool unlocked = chest.IsUnlocked(GameMaster.instance.MetaRuleset, pmc.player, now);
            slot.readyDisplay.SetActive(unlocked);
            slot.unlockingDisplay.SetActive(chest.IsUnlocking && !unlocked);
            // An unlocked chest shows the localized "Open". Any other chest shows the time left
            // from TimeToOpen, computed at the same instant as the unlocked check.
            slot.timeLabel.text = unlocked ? ScriptLocalization.Get("Open") : UIStringUtils.TimeStringForSeconds(chest.TimeToOpen(GameMaster.instance.MetaRuleset, pmc.player, now), true, true);

            // The tutorial chest-unlocked events fire only on the transition: the previous refresh
            // saw this slot unlocking and this one sees it unlocked. This check must come before
            // the flag is overwritten below.
            if (slotWasUnlocking[slotIndex] && unlocked && TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocked);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlocked);
            }
            slotWasUnlocking[slotIndex] = chest.IsUnlocking && !unlocked;

            if (animate)
            {
                // Punches the scale by 0.2 on each axis over 0.3 seconds, with one vibration and
                // no elasticity.
                slot.chestParent.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.3f, 1, 0);
            }
        }

        /// <summary>
        /// An unlocked chest opens; any other shows the unlock popup with its choices.
        /// </summary>
        public void StartOpenChest(int slotIndex)
        {
            ChestSlot chest = pmc.player.PlayerProgress.CurrentChests[slotIndex];
            if (chest == null)
            {
                return;
            }
            MetaRuleset rules = GameMaster.instance.MetaRuleset;
            if (chest.IsUnlocked(rules, pmc.player, GameMaster.instance.ClientTimeUTC()))
            {
                // An unlocked chest is opened with a web request for its slot, and no popup is
                // shown.
                new OpenChestWebRequest().Send(slotIndex, false);
                return;
            }
            // Looks for a different non-null chest that is already unlocking.
            bool anotherUnlocking = Array.Exists(pmc.player.PlayerProgress.CurrentChests, other => other != null && other != chest && other.IsUnlocking);
            ChestContentsRarityRule rule = rules.GetChestById(chest.Rarity);
            string chestName = rule != null ? ScriptLocalization.Get(rule.ChestName + "_Name") : string.Empty;
            // The sixth argument is true only when neither this chest nor any other chest is
            // unlocking. If no rarity rule is found, the chest name is empty.
            pmc.mainMenu.unlockChestPopup.Show(pmc, chestName, chest.Rarity, chest.Tier, slotIndex, !chest.IsUnlocking && !anotherUnlocking, true);
        }

        /// <summary>
        /// The free chests waiting, or the time until the next one comes.
        /// </summary>
        void RefreshFreeChest()
        {
            Player player = pmc.player;
            // While free chests are waiting, the label shows their count; at zero it shows the
            // time left until NextFreeChest.
            freeChestLabel.text = player.FreeChestCount > 0 ? player.FreeChestCount.ToString() : UIStringUtils.TimeStringForSeconds(player.NextFreeChest - GameMaster.instance.ClientTimeUTC(), true, true);
        }

        public void OpenFreeChest()
        {
            new OpenFreeChestWebRequest().Send();
        }

        public void SetKingdom(int kingdom)
        {
            pmc.SetPlayerKingdom((KingdomId)kingdom);
        }

        public void StartBattle()
        {
            // The second tutorial match takes the tutorial's own path. Otherwise, players at or
            // above RuneUnlockLevel pick runes first and the battle scene loads from the
            // selection's callback, while lower levels load the battle directly.
            if (TutorialUI.activeTutorial == Tutorial.TutorialSecondMatch)
            {
                pmc.tutorialUI.CheckForTutorialFight();
            }
            else if (pmc.player.PlayerProgress.Level >= GameMaster.instance.MetaRuleset.RuneUnlockLevel)
            {
                pmc.mainMenu.runeSelectionUI.Show(true, () => GameMaster.instance.LoadBattleRelayScene(false, null));
            }
            else
            {
                GameMaster.instance.LoadBattleRelayScene(false, null);
            }
        }

        public void RefreshRunePoints(int runePoints, bool animate)
        {
            runePointAmtLabel.text = runePoints.ToString("N0");
            if (animate)
            {
                runePointIcon.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.25f, 1, 0);
            }
        }

        /// <summary>
        /// During the reward sequence the shields counted so far come from the victory reward
        /// overlay; otherwise from the player.
        /// </summary>
        public void RefreshChampionChest(bool animate)
        {
            int points = rewardSequenceRunning ? pmc.mainMenu.victoryRewardUI.ChampionChestPoints : pmc.player.ChampionChestPoints;
            championChestLabel.text = points.ToString("N0");
            if (animate)
            {
                championChestShield.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.25f, 1, 0);
            }
        }

        public void CancelPendingChampionChestUpdate()
        {
            // With the flag cleared, the label falls back to the player's stored shield count.
            rewardSequenceRunning = false;
            RefreshChampionChest(false);
        }

        public void DoVictoryPointChange(int previousVictoryPoints)
        {
            int shown = previousVictoryPoints;
            int target = pmc.player.PlayerProgress.VictoryPoints;
            victoryPointAmtLabel.text = shown.ToString("N0");
            // Tweens a local copy of the count and writes it on every update. For example, going
            // from 1200 to 1250 over 0.75 s, the label passes through the values in between,
            // formatted by N0 with group separators. The tier label below changes at once.
            DOTween.To(() => shown, x => shown = x, target, victoryPointCountDuration).OnUpdate(() => victoryPointAmtLabel.text = shown.ToString("N0"));
            tierLabel.text = string.Format(ScriptLocalization.Get("TierNumber"), pmc.player.DisplayTier());
        }

        public float GetGoldIncreaseDuration(int previousGold)
        {
            // Returns zero when the gold did not change, so a caller has nothing to wait for;
            // otherwise it returns the header's own count duration.
            return pmc.player.PlayerProgress.Gold == previousGold ? 0f : pmc.mainMenu.headerUI.countDuration;
        }

        /// <summary>
        /// Counts the header's gold up from startGold to the player's gold.
        /// </summary>
        public void DoGoldIncrease(int startGold)
        {
            HeaderStatAnimationUI header = pmc.mainMenu.headerUI;
            header.SetGoldUI(startGold);
            // Setting the header to startGold first and then adding the difference makes it count
            // up; a start of 500 with 650 gold adds 150.
            header.AddGoldDiff(pmc.player.PlayerProgress.Gold - startGold);
        }

        public void EndVictoryRewardSequence()
        {
            rewardSequenceRunning = false;
            pendingHeaderUpdate = false;
            // Clears both sequence flags and the pending rune points. It then redraws the labels,
            // chest slots and header from the player model, so anything the sequence left half
            // counted ends at the stored values.
            pendingRunePoints = 0;
            Player player = pmc.player;
            victoryPointAmtLabel.text = player.PlayerProgress.VictoryPoints.ToString("N0");
            RefreshRunePoints(player.Season.RunePoints + player.PlayerProgress.PermanentRunePoints, false);
            RefreshChampionChest(false);
            for (int i = 0; i < chests.Length; i++)
            {
                InitializeChestSlot(i, false);
            }
            pmc.mainMenu.headerUI.Refresh(player);
        }
    }
}
