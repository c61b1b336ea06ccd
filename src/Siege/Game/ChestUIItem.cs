using System;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// References of one chest for sale in the shop.
    /// </summary>
    [Serializable]
    public class ChestUIItem
    {
        public int chestId;
        public TextMeshProUGUI chestTierText;
        public ChestUI chestUI;
        public TextMeshProUGUI chestNameText;
        public TextMeshProUGUI gemCostText;
        public GameObject discountSection;
        public TextMeshProUGUI discountText;
        public GameObject chestCountLeft;
    }
}
