/*
 * Opens a chest in stages. Initialize resets and shows the popup, ReceiveChestReward turns the
 * reward into a queue of currency lines and a queue of cards, and OnNextClick drains them:
 * currency first, then any draft picks, then cards. Picks fill one list of chosen rows per pending
 * draft reward, and all the lists are sent together after the last pick. Chests and loose cards
 * queued from elsewhere wait until CloseUI opens the next one. Once both queues are empty, the
 * offer that queued them is released.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The chest opening: the chest appears, and once its reward is in, each press shows the next
    /// thing inside (gold, gems, dust, the draft picks, then the cards) until the popup closes.
    /// Rewards queued from purchases and the inbox open one after another.
    /// </summary>
    public class ChestPopupUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public ChestUI chestUI;
        public float chestOpenDuration = 1.5f;
        public TextMeshProUGUI chestNameLabel;
        public TextMeshProUGUI itemsLeftLabel;
        public GameObject currencyDisplay;
        public TextMeshProUGUI currencyLabel;
        public DeckBuildingCardUI cardDisplay;
        public TextMeshProUGUI cardQuantityLabel;
        public GameObject newCardLabel;
        public GameObject draftDisplay;
        public DeckBuildingCardUI[] draftCards;

        /// <summary>
        /// Display strings for gold, gems and dust, shown one per press before any card.
        /// </summary>
        private readonly Queue<string> currencyItems = new Queue<string>();
        private readonly Queue<CardRewardObject> cardItems = new Queue<CardRewardObject>();
        /// <summary>
        /// Waiting rewards. They open only when no popup is displayed, or from CloseUI.
        /// </summary>
        private readonly Queue<ChestOpenPayload> queuedChests = new Queue<ChestOpenPayload>();
        private readonly Queue<CardRewardObject> queuedCards = new Queue<CardRewardObject>();
        private Player queuedPlayer;
        private SpecialOfferUI queuedSource;
        private bool rewardReceived;
        /// <summary>
        /// Non-null while a draft is in progress. draftChoices holds one list of chosen rows for
        /// each draft reward started so far, and the last list is the current one.
        /// </summary>
        private List<ChestReward> draftRewards;
        private List<List<int>> draftChoices;

        public void Initialize(int chestId, int tier = 0)
        {
            rewardReceived = false;
            currencyItems.Clear();
            cardItems.Clear();
            chestUI.gameObject.SetActive(true);
            // SpriteManager may return a different chest visual, so the field is reassigned to
            // whatever comes back.
            chestUI = SpriteManager.instance.ReplaceChestUI(chestId, tier, chestUI);
            ChestContentsRarityRule rule = GameMaster.instance.MetaRuleset.GetChestById(chestId);
            chestNameLabel.text = rule != null ? ScriptLocalization.Get(rule.ChestName + "_Name") : string.Empty;
            itemsLeftLabel.text = string.Empty;
            currencyDisplay.SetActive(false);
            cardDisplay.gameObject.SetActive(false);
            draftDisplay.SetActive(false);
            disabler.Show();
        }

        public void ReceiveChestReward(ChestReward reward, Player player)
        {
            // A null reward closes the popup, and closing also moves on to anything queued.
            if (reward == null)
            {
                CloseUI();
                return;
            }
            if (reward.Gold > 0)
            {
                currencyItems.Enqueue(reward.Gold.ToString("N0") + " " + ScriptLocalization.Get("Gold"));
            }
            if (reward.Gems > 0)
            {
                currencyItems.Enqueue(reward.Gems.ToString("N0") + " " + ScriptLocalization.Get("Gems"));
            }
            if (reward.Dust > 0)
            {
                currencyItems.Enqueue(reward.Dust.ToString("N0") + " " + ScriptLocalization.Get("Dust"));
            }
            if (reward.CardRewards != null)
            {
                foreach (CardRewardObject card in reward.CardRewards)
                {
                    cardItems.Enqueue(card);
                }
            }
            // The server keeps every draft reward not yet picked from; the picks go back for all
            // of them, in their order.
            if (reward.CardRewardChoices != null && reward.CardRewardChoices.Count > 0 && player != null && player.PendingDraftRewards != null)
            {
                // The draft data comes from the player's pending list, not from this reward, which
                // only shows that choices exist.
                draftRewards = player.PendingDraftRewards;
                draftChoices = new List<List<int>> { new List<int>() };
            }
            // From here on, presses advance. When the popup object is inactive, the first item
            // shows at once instead of after the chest open delay.
            rewardReceived = true;
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(OpenAfterDelay());
            }
            else
            {
                OnNextClick();
            }
        }

        IEnumerator OpenAfterDelay()
        {
            yield return new WaitForSeconds(chestOpenDuration);
            OnNextClick();
        }

        /// <summary>
        /// Cards and chests handed out together (inbox, deals, offers): each chest opens in turn,
        /// then the loose cards show as one more reward.
        /// </summary>
        public void QueueRewards(List<CardRewardObject> cards, List<ChestOpenPayload> chests, Player player, SpecialOfferUI source = null)
        {
            if (chests != null)
            {
                foreach (ChestOpenPayload chest in chests)
                {
                    queuedChests.Enqueue(chest);
                }
            }
            if (cards != null)
            {
                foreach (CardRewardObject card in cards)
                {
                    queuedCards.Enqueue(card);
                }
            }
            queuedPlayer = player;
            queuedSource = source;
            // If a popup is already open, the queued items wait for its CloseUI. Each call
            // overwrites the player and source, so the latest ones apply to everything still
            // queued.
            if (!disabler.IsDisplayed)
            {
                OpenNextQueued();
            }
        }

        void OpenNextQueued()
        {
            if (queuedChests.Count > 0)
            {
                ChestOpenPayload chest = queuedChests.Dequeue();
                Initialize(chest.ChestId, chest.Tier);
                ReceiveChestReward(chest.Reward, queuedPlayer);
            }
            else if (queuedCards.Count > 0)
            {
                // All loose cards are gathered into one reward, shown under chest id 0 with the
                // chest art hidden.
                ChestReward looseCards = new ChestReward();
                while (queuedCards.Count > 0)
                {
                    looseCards.CardRewards.Add(queuedCards.Dequeue());
                }
                Initialize(0);
                chestUI.gameObject.SetActive(false);
                ReceiveChestReward(looseCards, queuedPlayer);
            }
            else if (queuedSource != null)
            {
                // The offer is told its reward animation is done only after both queues are empty.
                queuedSource.carousel.specialOfferRewardAnimating = false;
                queuedSource = null;
            }
        }

        public void OnNextClick()
        {
            if (!rewardReceived)
            {
                return;
            }
            // The count is taken before this press uses an item, so it includes the one about to
            // show. Example: 2 currency lines and 1 card read 3 on the first press.
            itemsLeftLabel.text = (currencyItems.Count + cardItems.Count).ToString();
            if (currencyItems.Count > 0)
            {
                cardDisplay.gameObject.SetActive(false);
                currencyDisplay.SetActive(true);
                currencyLabel.text = currencyItems.Dequeue();
                return;
            }
            // Picks come after all the currency and before any card. Further presses only redraw
            // the current pick until OnDraftPick finishes the draft.
            if (draftRewards != null)
            {
                ShowDraftPick();
                return;
            }
            if (cardItems.Count > 0)
            {
                CardRewardObject card = cardItems.Dequeue();
                currencyDisplay.SetActive(false);
                cardDisplay.gameObject.SetActive(true);
                cardDisplay.SetPMC(GameMaster.instance.pmc);
                cardDisplay.RefreshUI(card.CardId, true);
                cardQuantityLabel.text = "x" + card.Quantity.ToString("N0");
                newCardLabel.SetActive(card.NewCard);
                return;
            }
            CloseUI();
        }

        /// <summary>
        /// The cards of the next pick, one from each row of choices.
        /// </summary>
        void ShowDraftPick()
        {
            // Each row lists one card per pick, so the cards shown are entry pick from every row.
            // Example: with three rows and one pick already made, each row shows its second card.
            List<List<CardRewardObject>> choices = draftRewards[draftChoices.Count - 1].CardRewardChoices;
            int pick = draftChoices[draftChoices.Count - 1].Count;
            currencyDisplay.SetActive(false);
            cardDisplay.gameObject.SetActive(false);
            draftDisplay.SetActive(true);
            for (int row = 0; row < draftCards.Length; row++)
            {
                // Card slots beyond the number of rows are hidden.
                draftCards[row].gameObject.SetActive(row < choices.Count);
                if (row < choices.Count)
                {
                    draftCards[row].SetPMC(GameMaster.instance.pmc);
                    draftCards[row].RefreshUI(choices[row][pick].CardId, true);
                }
            }
        }

        /// <summary>
        /// Takes the card of the given row for this pick; after the last pick the choices are
        /// sent, and the cards taken show with the others.
        /// </summary>
        public void OnDraftPick(int row)
        {
            if (draftRewards == null)
            {
                return;
            }
            List<List<CardRewardObject>> choices = draftRewards[draftChoices.Count - 1].CardRewardChoices;
            List<int> picks = draftChoices[draftChoices.Count - 1];
            if (row < 0 || row >= choices.Count)
            {
                return;
            }
            // The chosen card joins the card queue, so it shows after the draft like the chest's
            // own cards.
            cardItems.Enqueue(choices[row][picks.Count]);
            picks.Add(row);
            // A draft is complete when the number of picks equals the length of the first row.
            // Example: rows of three cards need three picks. Then the next draft starts or, after
            // the last one, all choices are sent and the draft ends.
            if (picks.Count == choices[0].Count)
            {
                if (draftChoices.Count < draftRewards.Count)
                {
                    draftChoices.Add(new List<int>());
                }
                else
                {
                    new ApplyDraftChoices().Send(draftChoices);
                    draftRewards = null;
                    draftDisplay.SetActive(false);
                }
            }
            // Continues the sequence: the next pick, or the next card once the draft has ended.
            OnNextClick();
        }

        public void CloseUI()
        {
            // Stops a pending open delay, so it cannot advance a popup that is already closed.
            // Clearing draftRewards drops an unfinished draft without sending its picks.
            StopAllCoroutines();
            rewardReceived = false;
            draftRewards = null;
            currencyItems.Clear();
            cardItems.Clear();
            disabler.Hide();
            if (TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlockUIClosed);
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlockUIClosed);
            }
            // Opening the next queued item here chains all queued chests and then the loose cards,
            // one after another.
            OpenNextQueued();
        }
    }
}
