/*
 * Holds the clan search options and the clans found for a scrollable list. Each option change
 * clamps its value, rebuilds the rows from the clans already held and sends a new search.
 * GotSearchResults replaces the held clans and rebuilds the rows again. PassesOptions filters rows
 * again on the client; they are then sorted by sortOrder and placed clanEntryHeight apart below
 * the options entry, with the content height set to fit.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The clan browser: the search options row (AdvancedOptionsUI) on top of the clans found,
    /// filtered and sorted by those options. Rows are laid out by their entry heights.
    /// </summary>
    public class BrowseClansUI : MonoBehaviour
    {
        /// <summary>
        /// Max only counts the values, so button presses can cycle through the rest with modulo.
        /// </summary>
        public enum SortOrder { Score, Members, Name, Max }
        public enum RecruitmentSearch { Any, CanJoin, Max }

        public RectTransform content;
        public AdvancedOptionsUI advancedOptionsPrefab;
        public ClanEntryUI clanEntryPrefab;
        public float clanEntryHeight = 120f;
        public float collapsedOptionsHeight = 90f;

        public AdvancedOptionsUI advancedOptionsContainer { get; set; }
        public bool optionsCollapsed { get; set; }
        public SortOrder sortOrder { get; set; }
        public RecruitmentSearch recruitmentSearch { get; set; }
        public int minMembers { get; set; }
        public int maxMembers { get; set; }
        /// <summary>
        /// These score bounds are indexes into SharedConstants.clanScoreSearchThresholds, not
        /// scores.
        /// </summary>
        public int minScoreIndex { get; set; }
        public int maxScoreIndex { get; set; }
        public string locationString { get; set; }

        /// <summary>
        /// Created on the first Show; its EntryHeight is the options row height used for layout.
        /// </summary>
        private AdvancedOptionsEntry optionsEntry;
        private readonly List<Clan> foundClans = new List<Clan>();
        private readonly List<ClanEntryUI> clanEntries = new List<ClanEntryUI>();

        void Awake()
        {
            optionsCollapsed = true;
            minMembers = 1;
            maxMembers = MaxClanMembers();
            minScoreIndex = 0;
            maxScoreIndex = SharedConstants.clanScoreSearchThresholds.Length - 1;
            // In PassesOptions, "_International" means no location filter.
            locationString = "_International";
        }

        static int MaxClanMembers()
        {
            GameMaster gm = GameMaster.instance;
            // Falls back to 50 members while the ruleset is not loaded.
            return gm != null && gm.MetaRuleset != null && gm.MetaRuleset.clanRuleset != null ? gm.MetaRuleset.clanRuleset.maxMembers : 50;
        }

        public void Show()
        {
            gameObject.SetActive(true);
            if (advancedOptionsContainer == null)
            {
                // Creates the options row at the collapsed height and hands it this data entry.
                optionsEntry = new AdvancedOptionsEntry { BrowseClansUi = this, EntryHeight = collapsedOptionsHeight };
                AdvancedOptionsUI options = Instantiate(advancedOptionsPrefab, content);
                options.transform.localScale = Vector3.one;
                options.SetupItemData(optionsEntry);
            }
            // Draws the clans already held right away, before the new search replies.
            ForceDisplayRefresh();
            Search();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Clans found by a search; the ones outside the options are left out.
        /// </summary>
        public void GotSearchResults(SearchClanPayload payload)
        {
            // A null payload or clan list leaves the list empty.
            foundClans.Clear();
            if (payload != null && payload.Clans != null)
            {
                foundClans.AddRange(payload.Clans);
            }
            ForceDisplayRefresh();
        }

        bool PassesOptions(Clan clan)
        {
            // Both the member bounds and the score bounds are inclusive.
            int minScore = SharedConstants.clanScoreSearchThresholds[minScoreIndex];
            int maxScore = SharedConstants.clanScoreSearchThresholds[maxScoreIndex];
            if (clan.MemberCount < minMembers || clan.MemberCount > maxMembers)
            {
                return false;
            }
            if (clan.Score < minScore || clan.Score > maxScore)
            {
                return false;
            }
            if (locationString != "_International" && clan.Location != locationString)
            {
                return false;
            }
            // CanJoin also requires the player's tier to reach the clan's minimum tier, and the
            // clan to have a free place below the member cap.
            if (recruitmentSearch == RecruitmentSearch.CanJoin)
            {
                Player player = GameMaster.instance.pmc.player;
                if (player.PlayerProgress.Tier < clan.MinimumTier || clan.MemberCount >= MaxClanMembers())
                {
                    return false;
                }
            }
            return true;
        }

        public float CalculateContentHeight()
        {
            float optionsHeight = optionsEntry != null ? optionsEntry.EntryHeight : collapsedOptionsHeight;
            // For example, an options row of 90 and three rows of 120 give 450.
            return optionsHeight + clanEntries.Count * clanEntryHeight;
        }

        public void SetContainerHeight(float height)
        {
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Rebuilds the clan rows from the found clans and lays every row out below the options.
        /// </summary>
        public void ForceDisplayRefresh()
        {
            // Rows are destroyed and recreated on every refresh rather than reused.
            foreach (ClanEntryUI entry in clanEntries)
            {
                Destroy(entry.gameObject);
            }
            clanEntries.Clear();

            List<Clan> shown = foundClans.FindAll(PassesOptions);
            // Members sorts by count, largest first, and Name sorts A to Z ordinally, ignoring
            // case. Any other value, Score included, sorts by score, highest first.
            switch (sortOrder)
            {
                case SortOrder.Members:
                    shown.Sort((a, b) => b.MemberCount.CompareTo(a.MemberCount));
                    break;
                case SortOrder.Name:
                    shown.Sort((a, b) => string.Compare(a.Name, b.Name, System.StringComparison.OrdinalIgnoreCase));
                    break;
                default:
                    shown.Sort((a, b) => b.Score.CompareTo(a.Score));
                    break;
            }

            float y = optionsEntry != null ? optionsEntry.EntryHeight : collapsedOptionsHeight;
            if (advancedOptionsContainer != null)
            {
                advancedOptionsContainer.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            }
            foreach (Clan clan in shown)
            {
                ClanEntryUI entry = Instantiate(clanEntryPrefab, content);
                entry.transform.localScale = Vector3.one;
                // Each row's top sits y below the content top; with the defaults, the first row is
                // at -90 and the next at -210.
                entry.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -y);
                entry.Initialize(clan);
                clanEntries.Add(entry);
                y += clanEntryHeight;
            }
            SetContainerHeight(CalculateContentHeight());
        }

        void OptionsChanged()
        {
            if (advancedOptionsContainer != null && optionsEntry != null)
            {
                advancedOptionsContainer.SetupItemData(optionsEntry);
            }
            ForceDisplayRefresh();
            Search();
        }

        void Search()
        {
            // In offline mode no request is sent, and the list keeps the clans it already holds.
            if (GameMaster.instance.offlineMode)
            {
                return;
            }
            int[] thresholds = SharedConstants.clanScoreSearchThresholds;
            // Score bounds go to the server as threshold values, not indexes; GotSearchResults
            // receives the reply.
            new SearchClanWebRequest().Send(sortOrder, recruitmentSearch, minMembers, maxMembers, thresholds[minScoreIndex], thresholds[maxScoreIndex], locationString, GotSearchResults);
        }

        public void OnClansICanJoinPress()
        {
            // Cycles through the values below Max and wraps: Any, CanJoin, Any.
            recruitmentSearch = (RecruitmentSearch)(((int)recruitmentSearch + 1) % (int)RecruitmentSearch.Max);
            OptionsChanged();
        }

        public void OnSortIncrememntPress()
        {
            sortOrder = (SortOrder)(((int)sortOrder + 1) % (int)SortOrder.Max);
            OptionsChanged();
        }

        public void OnMinMemberIncrementPress()
        {
            OnMinPlayersSet(minMembers + 1);
        }

        public void OnMinMemberDecrementPress()
        {
            OnMinPlayersSet(minMembers - 1);
        }

        public void OnMaxMemberIncrementPress()
        {
            OnMaxPlayersSet(maxMembers + 1);
        }

        public void OnMaxMemberDecrementPress()
        {
            OnMaxPlayersSet(maxMembers - 1);
        }

        public void OnMinPlayersSet(int value)
        {
            // Clamped to the range 1 through maxMembers, so the minimum never passes the maximum.
            minMembers = Mathf.Clamp(value, 1, maxMembers);
            OptionsChanged();
        }

        public void OnMaxPlayersSet(int value)
        {
            // Clamped from minMembers up to the ruleset's member cap.
            maxMembers = Mathf.Clamp(value, minMembers, MaxClanMembers());
            OptionsChanged();
        }

        public void OnMinScoreIncrementPress()
        {
            // The min score step never rises past the max step.
            minScoreIndex = Mathf.Min(minScoreIndex + 1, maxScoreIndex);
            OptionsChanged();
        }

        public void OnMinScoreDecrementPress()
        {
            minScoreIndex = Mathf.Max(minScoreIndex - 1, 0);
            OptionsChanged();
        }

        public void OnMaxScoreIncrementPress()
        {
            // The max step never passes the last threshold.
            maxScoreIndex = Mathf.Min(maxScoreIndex + 1, SharedConstants.clanScoreSearchThresholds.Length - 1);
            OptionsChanged();
        }

        public void OnMaxScoreDecrementPress()
        {
            // The open-ended top step follows a real threshold, so its index is never 0.
            maxScoreIndex = Mathf.Max(maxScoreIndex - 1, Mathf.Max(minScoreIndex, 1));
            OptionsChanged();
        }

        public void OnMinScoreSet(int score)
        {
            // A typed score snaps to its threshold step, then is held at or below the max step.
            minScoreIndex = Mathf.Min(ScoreIndex(score), maxScoreIndex);
            OptionsChanged();
        }

        public void OnMaxScoreSet(int score)
        {
            // Uses the same floor as the decrement: at least the min step, and never below 1.
            maxScoreIndex = Mathf.Max(ScoreIndex(score), Mathf.Max(minScoreIndex, 1));
            OptionsChanged();
        }

        /// <summary>
        /// The highest threshold step at or below score.
        /// </summary>
        static int ScoreIndex(int score)
        {
            int[] thresholds = SharedConstants.clanScoreSearchThresholds;
            int index = 0;
            // For thresholds 0, 1000 and 2000, a score of 1500 gives 1 and 2500 gives 2, while any
            // score below 1000 gives 0.
            while (index < thresholds.Length - 1 && thresholds[index + 1] <= score)
            {
                index++;
            }
            return index;
        }

        public void OnLocationPress()
        {
            // Keys are stored as object to fit the selection UI's dictionary, and the chosen key
            // is cast back to string for locationString.
            var locations = new Dictionary<object, string>();
            foreach (var pair in GameMaster.GetLocationCodeStrings())
            {
                locations.Add(pair.Key, pair.Value);
            }
            GameMaster.instance.pmc.mainMenu.clanScreen.selectionUI.Show(locations, I2.Loc.ScriptLocalization.Get("Location"), selected =>
            {
                locationString = (string)selected;
                OptionsChanged();
            });
        }
    }
}
