/*
 * Lists the season's runes as entries, rebuilt on every refresh, and tracks whether a battle is
 * waiting on this screen. Initialize must supply pmc before Show, because RefreshUI and the popup
 * read it. Show stores the battle callback, and OnBattlePress hides the screen and runs that
 * callback at most once.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The season's runes with the player's progress on each. Before a battle the player picks the
    /// rune to take along and the battle button starts the fight.
    /// </summary>
    public class RuneSelectionUI : MonoBehaviour
    {
        public PopupHandler disabler;
        public RuneProgressEntryUI entryPrefab;
        public RectTransform entryContainer;
        public RuneInfoPopupUI runeInfoPopup;
        public Button battleButton;

        public bool battlePending { get; private set; }
        public PlayerModelCoordinator pmc { get; private set; }

        private readonly List<RuneProgressEntryUI> entries = new List<RuneProgressEntryUI>();
        private Action onBattle;

        /// <summary>
        /// The player-model coordinator of the menu this screen belongs to; MainMenuUI hands it on.
        /// </summary>
        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
        }

        public void Show(bool battlePending, Action onBattle)
        {
            this.battlePending = battlePending;
            this.onBattle = onBattle;
            battleButton.gameObject.SetActive(battlePending);
            disabler.Show();
            RefreshUI();
        }

        public void RefreshUI()
        {
            // Destroying and rebuilding every entry keeps the list in step with the season's
            // current rune list.
            foreach (RuneProgressEntryUI entry in entries)
            {
                Destroy(entry.gameObject);
            }
            entries.Clear();

            MetaRuleset metaRules = GameMaster.instance.MetaRuleset;
            Player player = pmc.player;
            // Without a season rule or rune list, the list stays empty.
            if (metaRules.SeasonRule == null || metaRules.SeasonRule.RuneInfo == null)
            {
                return;
            }
            foreach (SeasonRuneInfo runeInfo in metaRules.SeasonRule.RuneInfo)
            {
                RuneProgressEntryUI entry = Instantiate(entryPrefab, entryContainer);
                // Resets the scale after parenting, so the container's scale does not distort the
                // entry.
                entry.transform.localScale = Vector3.one;
                entry.Initialize(runeInfo, player, this, player.IsRuneRankUnlocked(metaRules, runeInfo.Rank));
                entry.RefreshSelection();
                entries.Add(entry);
            }
        }

        public void SelectRune(int runeId)
        {
            // The selection lives on pmc, and each entry re-reads it in RefreshSelection.
            pmc.selectedRuneId = runeId;
            foreach (RuneProgressEntryUI entry in entries)
            {
                entry.RefreshSelection();
            }
        }

        public void OnBattlePress()
        {
            Hide();
            if (onBattle != null)
            {
                Action battle = onBattle;
                // Clearing the callback before running it means a second press, or a re-entrant
                // call, cannot start another battle.
                onBattle = null;
                battle();
            }
        }

        public void Hide()
        {
            // Clearing this hides the popup's select button the next time the popup is
            // initialised.
            battlePending = false;
            disabler.Hide();
        }
    }
}
