/*
 * Groups the image and text references that make up one chest slot.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
    public class ChestSlotUI
    {
        public Image slotBG;
        public Image chestImage;
        public Text timeToOpenLocked;
        public Text openCost;
    }
