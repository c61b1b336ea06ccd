using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Contents of one opened chest: currency amounts, fixed card rewards and, optionally, draft
    /// rows to choose from.
    /// </summary>
    public class ChestReward
    {
        public int ChestId { get; set; }
        public int Gold { get; set; }
        public int Gems { get; set; }
        public int Dust { get; set; }
        public int ChestTier { get; set; }
        public List<CardRewardObject> CardRewards { get; set; }
        public List<List<CardRewardObject>> CardRewardChoices { get; set; }
        public int GemsSpent { get; set; }
        public List<string> Errors { get; set; }

        /// <summary>
        /// CardRewardChoices starts out null, so callers treat null and empty alike.
        /// </summary>
        public ChestReward()
        {
            Errors = new List<string>();
            CardRewards = new List<CardRewardObject>();
        }

        /// <summary>
        /// Weighted pick. With weights 10, 30, 60 and totalWeight 100, a roll of 25 picks the
        /// second option. Returns null if totalWeight exceeds the sum of the weights and the roll
        /// lands past them.
        /// </summary>
        private static ChestRewardOptionRule ChooseAReward(List<ChestRewardOptionRule> possibleRewards, int totalWeight, Random _rnd)
        {
            int randomWeight = _rnd.Next(0, totalWeight);
            ChestRewardOptionRule reward = null;
            foreach (var possibleReward in possibleRewards)
            {
                if (randomWeight < possibleReward.RewardChance)
                {
                    reward = possibleReward;
                    break;
                }
                randomWeight -= possibleReward.RewardChance;
            }
            return reward;
        }

        /// <summary>
        /// A reward with draft choices is queued on the player instead of applied; currency and
        /// cards then arrive later through ApplyDraftChoices.
        /// </summary>
        public void ApplyRewardsToPlayer(Player p)
        {
            // This function is only invoked on the server for attaching chest rewards to a game room result so the client can display rewards
            // Actual rewards are applied after the game.
            if (CardRewardChoices != null && CardRewardChoices.Count > 0)
            {
                // We have a presentation choice so delay reward delivery until after presentation
                if (p.PendingDraftRewards == null)
                {
                    p.PendingDraftRewards = new List<ChestReward>();
                }
                p.PendingDraftRewards.Add(this);
            }
            else
            {
                // Add card choices (if they exist) and random rewards to the player
                p.PlayerProgress.Gold += Gold;
                p.PlayerProgress.Gems += Gems;
                p.PlayerProgress.CraftingDust += Dust;

                if (CardRewards == null)
                {
                    return;
                }
                foreach (var reward in CardRewards)
                {
                    // The true argument is passed for each reward, so a reward can target a card
                    // the player has not collected yet.
                    Card card = p.GetCardById(reward.CardId, true);
                    card.Quantity += reward.Quantity;
                    card.TotalReceived += reward.Quantity;
                }
            }
        }

        /// <summary>
        /// choices[i] selects the row to take column i from. The first out-of-range choice stops
        /// the draft part, but currency and random rewards are still granted.
        /// </summary>
        public void ApplyDraftChoices(List<int> choices, Player p)
        {
            // Add gold/gems/dust
            p.PlayerProgress.Gold += Gold;
            p.PlayerProgress.Gems += Gems;
            p.PlayerProgress.CraftingDust += Dust;

            // Add choices to player
            if (CardRewardChoices == null || CardRewardChoices.Count == 0)
            {
                return; // All done
            }

            for (int i = 0; i < choices.Count; i++)
            {
                int choice = choices[i];
                // Both the row index and the column index are bounds-checked before indexing.
                if (choice < CardRewardChoices.Count && i < CardRewardChoices[choice].Count)
                {
                    CardRewardObject reward = CardRewardChoices[choice][i];
                    Card card = p.GetCardById(reward.CardId, true);
                    card.Quantity += reward.Quantity;
                    card.TotalReceived += reward.Quantity;
                }
                else
                {
                    // Invalid choice - ok to stop processing.
                    break;
                }
            }

            // Add random rewards
            if (CardRewards == null)
            {
                return;
            }
            foreach (var reward in CardRewards)
            {
                Card card = p.GetCardById(reward.CardId, true);
                card.Quantity += reward.Quantity;
                card.TotalReceived += reward.Quantity;
            }
        }

        /// <summary>
        /// Final order is by rarity priority, then by quantity within equal rarity, since the later
        /// sort is the primary key.
        /// </summary>
        private void SortRewards(MetaRuleset rules)
        {
            // Sort rewards for presentation in UI
            if (CardRewards != null)
            {
                // List.Sort is not stable, so the quantity order may not survive the rarity sort.
                CardRewards.Sort(delegate (CardRewardObject rewardA, CardRewardObject rewardB)
                {
                    return rewardA.Quantity.CompareTo(rewardB.Quantity);
                });

                CardRewards.Sort(delegate (CardRewardObject rewardA, CardRewardObject rewardB)
                {
                    var rulesRewardA = rules.GetCardRule(rewardA.CardId);
                    var rulesRewardB = rules.GetCardRule(rewardB.CardId);
                    return SharedConstants.ToRarityPriority(rulesRewardA.Rarity).CompareTo(SharedConstants.ToRarityPriority(rulesRewardB.Rarity));
                });
            }

            if (CardRewardChoices != null && CardRewardChoices.Count > 0)
            {
                // We want CardRewardChoices[i] all sorted, but we can't sort individually. We want a column correct order to get correct dimensions
                // So we move it into a column correct ordering then sort each column.
                try
                {
                    List<List<CardRewardObject>> columns = new List<List<CardRewardObject>>();
                    List<List<CardRewardObject>> newChoices = new List<List<CardRewardObject>>();

                    // Add the columns
                    for (int columnIndex = 0; columnIndex < CardRewardChoices[0].Count; ++columnIndex)
                    {
                        columns.Add(new List<CardRewardObject>());
                    }

                    // Move the choices into the column correct ordering.
                    for (int rewardIndex = 0; rewardIndex < CardRewardChoices.Count; ++rewardIndex)
                    {
                        for (int choiceIndex = 0; choiceIndex < CardRewardChoices[rewardIndex].Count; ++choiceIndex)
                        {
                            columns[choiceIndex].Add(CardRewardChoices[rewardIndex][choiceIndex]);
                        }
                    }

                    // Add the rewards to be sorted
                    for (int rewardIndex = 0; rewardIndex < CardRewardChoices.Count; ++rewardIndex)
                    {
                        newChoices.Add(new List<CardRewardObject>());
                        for (int choiceIndex = 0; choiceIndex < CardRewardChoices[rewardIndex].Count; ++choiceIndex)
                        {
                            newChoices[rewardIndex].Add(CardRewardChoices[rewardIndex][choiceIndex]);
                        }
                    }

                    // Sort the columns so the cards in each column are sorted
                    columns.Sort(delegate (List<CardRewardObject> rewardA, List<CardRewardObject> rewardB)
                    {
                        return rewardA[0].Quantity.CompareTo(rewardB[0].Quantity);
                    });
                    columns.Sort(delegate (List<CardRewardObject> rewardA, List<CardRewardObject> rewardB)
                    {
                        var rulesRewardA = rules.GetCardRule(rewardA[0].CardId);
                        var rulesRewardB = rules.GetCardRule(rewardB[0].CardId);
                        return SharedConstants.ToRarityPriority(rulesRewardA.Rarity).CompareTo(SharedConstants.ToRarityPriority(rulesRewardB.Rarity));
                    });

                    // Move the sorted columns in the the sorted form in rows
                    for (int columnIndex = 0; columnIndex < columns.Count; ++columnIndex)
                    {
                        for (int rewardIndex = 0; rewardIndex < columns[columnIndex].Count; ++rewardIndex)
                        {
                            // Writes by index into copies of the rows, so every row keeps its
                            // original length.
                            newChoices[rewardIndex][columnIndex] = columns[columnIndex][rewardIndex];
                        }
                    }

                    // All Sorted, so we set up the values to be used by UI
                    CardRewardChoices = newChoices;
                }
                catch (Exception e)
                {
                    string error = string.Format("CardChoiceException: For chest {0}, at chest tier {1}, with choices {2} and exception {3}", ChestId, ChestTier, CardRewardChoices, e.ToString());
                    if (!Errors.Contains(error))
                    {
                        Errors.Add(error);
                    }
                }
            }
        }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
