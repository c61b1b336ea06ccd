/*
 * Rebuilds the challenge list from scratch on each refresh and switches between that list and the
 * progress screen. The rule list is kept, so a press by index can hand the matching rule to the
 * progress screen before showing it. Each switch deactivates the other screen.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The challenges page: the list of running challenges to pick from, and the progress screen
    /// of the challenge the player is in.
    /// </summary>
    public class ChallengesUI : MonoBehaviour
    {
        public static ChallengesUI instance;

        public GameObject selectionScreen;
        public RectTransform challengeListContainer;
        public GameObject challengeEntryPrefab;
        public GameObject noChallengesLabel;
        public ChallengeProgressUI challengeProgressUI;

        private readonly List<GameObject> entries = new List<GameObject>();
        private List<ChallengeRule> challenges = new List<ChallengeRule>();

        void Awake()
        {
            // A single static reference; a later Awake overwrites it.
            instance = this;
        }

        public void RefreshUI(List<ChallengeRule> challenges)
        {
            // A null list becomes empty, so Count and indexing stay valid and the "no challenges"
            // label shows.
            this.challenges = challenges ?? new List<ChallengeRule>();
            foreach (GameObject entry in entries)
            {
                // Old entries are destroyed before new ones are built. The rules themselves stay
                // in challenges, in the same order as the entries.
                Destroy(entry);
            }
            entries.Clear();

            string language = LocalizationManager.CurrentLanguageCode;
            for (int i = 0; i < this.challenges.Count; i++)
            {
                ChallengeRule rule = this.challenges[i];
                GameObject entry = Instantiate(challengeEntryPrefab, challengeListContainer);
                entry.transform.localScale = Vector3.one;
                TextMeshProUGUI label = entry.GetComponentInChildren<TextMeshProUGUI>();
                label.text = rule.GetDisplayName(language);
                entries.Add(entry);
            }
            noChallengesLabel.SetActive(this.challenges.Count == 0);
        }

        public void ShowChallengeSelectionScreen()
        {
            challengeProgressUI.gameObject.SetActive(false);
            selectionScreen.SetActive(true);
        }

        public void OnChallengePress(int index)
        {
            // Indexes are checked against the current list, so a press with an index outside it
            // does nothing.
            if (index < 0 || index >= challenges.Count)
            {
                return;
            }
            challengeProgressUI.SetChallenge(challenges[index]);
            ShowChallengeProgress(true);
        }

        public void ShowChallengeProgress(bool animate)
        {
            selectionScreen.SetActive(false);
            challengeProgressUI.gameObject.SetActive(true);
            challengeProgressUI.Show(animate);
        }
    }
}
