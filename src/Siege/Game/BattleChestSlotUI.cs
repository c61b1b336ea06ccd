using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One of the battle screen's chest slots: the chest in it, or the empty look, and its
    /// unlock time.
    /// </summary>
    public class BattleChestSlotUI : MonoBehaviour
    {
        public RectTransform chestParent;
        public ChestUI chestUI;
        public GameObject emptyDisplay;
        public GameObject unlockingDisplay;
        public GameObject readyDisplay;
        public TextMeshProUGUI timeLabel;

        /// <summary>
        /// The chest rarity and tier the slot's picture was made for; -1 before the first.
        /// </summary>
        public int shownRarity { get; set; } = -1;
        public int shownTier { get; set; }
    }
}
