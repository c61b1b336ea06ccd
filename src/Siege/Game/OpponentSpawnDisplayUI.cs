/*
 * Keeps one slot per index, each with a canvas group and optional portrait and level arrays.
 * ShowUnitSpawn fills a slot and runs its own tween sequence. Before a slot is filled again,
 * ClearActiveUIs stops that slot's earlier animation and hides it, so a quick repeat restarts
 * cleanly instead of overlapping. Slots start hidden in Awake. Any index outside the slot array is
 * ignored. With the default timings a slot stays up for 2.15 seconds.
 */
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Shows the opponent's unit spawns: one slot per troop card of the opponent's deck, each
    /// flashing up the unit's portrait (and its level while boosted) for a moment when that unit
    /// is sent in.
    /// </summary>
    public class OpponentSpawnDisplayUI : MonoBehaviour
    {
        public CanvasGroup[] slotGroups;
        public Image[] portraits;
        public TextMeshProUGUI[] levelTexts;
        public Color boostColor;

        public float popInDuration = 0.15f;
        public float displayDuration = 1.5f;
        public float fadeOutDuration = 0.5f;

        private Sequence[] slotSequences;

        private void Awake()
        {
            if (slotGroups == null)
            {
                // An empty array, rather than null, makes every later bounds check reject each
                // index instead of failing.
                slotGroups = new CanvasGroup[0];
            }
            slotSequences = new Sequence[slotGroups.Length];
            for (int i = 0; i < slotGroups.Length; i++)
            {
                slotGroups[i].alpha = 0f;
            }
        }

        public void ShowUnitSpawn(string level, int cardId, int index, bool boostActive, bool boosted)
        {
            if (index < 0 || index >= slotGroups.Length)
            {
                return;
            }

            // Killing the slot's running sequence first prevents an old fade-out from hiding the
            // new display.
            ClearActiveUIs(index);

            if (portraits != null && index < portraits.Length)
            {
                SpriteManager.instance.SetCardArt(cardId, portraits[index], boosted);
            }
            if (levelTexts != null && index < levelTexts.Length)
            {
                // The level arrives already as a string and is only placed into the localized
                // format.
                levelTexts[index].text = string.Format(ScriptLocalization.Get("LevelDisplay"), level);
                levelTexts[index].color = boosted ? boostColor : Color.white;
                // The level appears when either boost applies. A boosted card also gets
                // boostColor.
                levelTexts[index].gameObject.SetActive(boostActive || boosted);
            }

            RectTransform slotRect = slotGroups[index].GetComponent<RectTransform>();
            // The slot starts at half size and grows to full size while it fades in.
            slotRect.localScale = Vector3.one * 0.5f;

            Sequence sequence = DOTween.Sequence();
            sequence.Append(slotGroups[index].DOFade(1f, popInDuration));
            // Join runs the scale-up together with the fade-in rather than after it.
            sequence.Join(slotRect.DOScale(Vector3.one, popInDuration).SetEase(Ease.OutBack));
            sequence.AppendInterval(displayDuration);
            sequence.Append(slotGroups[index].DOFade(0f, fadeOutDuration));
            sequence.Play();
            // The sequence is kept so that the next ClearActiveUIs on this index can stop it.
            slotSequences[index] = sequence;
        }

        public void ClearActiveUIs(int index)
        {
            // The null check on slotSequences covers calls that arrive before Awake has built the
            // array.
            if (slotSequences == null || index < 0 || index >= slotGroups.Length)
            {
                return;
            }

            if (slotSequences[index] != null)
            {
                slotSequences[index].Kill();
                slotSequences[index] = null;
            }
            // Alpha is forced to zero even when nothing was running, so the slot is always hidden
            // afterwards.
            slotGroups[index].alpha = 0f;
        }
    }
}
