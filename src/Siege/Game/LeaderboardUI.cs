/*
 * ShowView records the view and then does one of two things. It displays an empty list at once
 * when offline or when friends are asked for without a social manager; otherwise it sends a
 * LeaderboadWebRequest. The server's answers come back through the Got methods to Display, which
 * turns each JSON object into a LeaderboardEntryData and hands the list and battle screen to the
 * scroller.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The leaderboard popup: one list per view (friends and the ranked views), filled from the
    /// server's answer, and last season's list.
    /// </summary>
    public class LeaderboardUI : MonoBehaviour
    {
        public static LeaderboardUI instance;

        public PopupHandler disabler;
        public SmartListScroller listScroller;
        public GameObject loadingIndicator;
        public GameObject emptyLabel;
        public TextMeshProUGUI headerLabel;

        private BattleScreenUI battleScreen;
        /// <summary>
        /// Show reopens whichever view was last shown; before any tab press this is the enum's
        /// default value.
        /// </summary>
        private LeaderboardView currentView;
        /// <summary>
        /// The filter outlives view changes and Show calls, so each new request for a view uses the
        /// last filter pressed.
        /// </summary>
        private LeaderboardFilter currentFilter = LeaderboardFilter.Country;

        void Awake()
        {
            instance = this;
        }

        public void Show(BattleScreenUI battleScreen)
        {
            this.battleScreen = battleScreen;
            disabler.Show();
            ShowView(currentView);
        }

        public void Hide()
        {
            disabler.Hide();
        }

        public void OnTabPress(int view)
        {
            ShowView((LeaderboardView)view);
        }

        public void OnFilterPress(int filter)
        {
            currentFilter = (LeaderboardFilter)filter;
            ShowView(currentView);
        }

        public void OnLastSeasonPress()
        {
            if (GameMaster.instance.offlineMode)
            {
                return;
            }
            loadingIndicator.SetActive(true);
            // The answer arrives through GotLastSeasonData.
            new LastSeasonLeaderboadWebRequest().Send();
        }

        void ShowView(LeaderboardView view)
        {
            currentView = view;
            if (GameMaster.instance.offlineMode || (view == LeaderboardView.Friends && SocialManager.instance == null))
            {
                // Going through Display with an empty array still hides the loading indicator and
                // turns on the empty label.
                Display(new JArray(), view);
                return;
            }
            loadingIndicator.SetActive(true);
            emptyLabel.SetActive(false);
            new LeaderboadWebRequest().Send(view, currentFilter, GameMaster.instance.pmc.player);
        }

        public void GotLeaderboardData(JArray data, LeaderboardView view)
        {
            // An answer for a tab the user has since left is dropped, so a slow reply cannot
            // overwrite the list now shown.
            if (view == currentView)
            {
                Display(data, view);
            }
        }

        public void GotFriendLeaderboardData(JArray data, LeaderboardView view)
        {
            if (view == currentView)
            {
                Display(data, view);
            }
        }

        public void GotLastSeasonData(JArray data)
        {
            // No view check here: the last-season list is shown under the current view, and its
            // entries get that view as lbViewType.
            Display(data, currentView);
        }

        void Display(JArray data, LeaderboardView view)
        {
            loadingIndicator.SetActive(false);
            List<LeaderboardEntryData> entries = new List<LeaderboardEntryData>();
            foreach (JToken token in data)
            {
                JObject entry = token as JObject;
                // Tokens that are not JSON objects are skipped and take no rank.
                if (entry == null)
                {
                    continue;
                }
                // Keys are read in more than one casing, because the same fields may arrive as
                // DisplayName or name, PlayerProfileID, Id or id, and so on.
                entries.Add(new LeaderboardEntryData
                {
                    lbViewType = view,
                    name = Read(entry, "DisplayName", "name"),
                    Id = Read(entry, "PlayerProfileID", "Id", "id"),
                    victoryPoints = ReadInt(entry, "VictoryPoints", "victoryPoints"),
                    rank = ReadInt(entry, "Rank", "rank") > 0 ? ReadInt(entry, "Rank", "rank") : entries.Count + 1
                });
            }
            emptyLabel.SetActive(entries.Count == 0);
            listScroller.Initialize(entries, battleScreen);
        }

        static string Read(JObject entry, params string[] keys)
        {
            foreach (string key in keys)
            {
                JToken value = entry[key];
                // The first key that is present and not JSON null wins, and its text is returned.
                // If no key matches, an empty string is returned.
                if (value != null && value.Type != JTokenType.Null)
                {
                    return value.ToString();
                }
            }
            return string.Empty;
        }

        static int ReadInt(JObject entry, params string[] keys)
        {
            int value;
            // Empty text, decimals such as "12.5" and values outside int range all give 0.
            return int.TryParse(Read(entry, keys), out value) ? value : 0;
        }
    }
}
