using System;
using Dalvodor.Siege.SharedDataDefinitions;
using TMPro;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// References of one gem package in the shop, with the store product it sells.
    /// </summary>
    [Serializable]
    public class GemUIItem
    {
        public string gemIAPId;
        public GemId gemID;
        public TextMeshProUGUI gemAmountText;
        public TextMeshProUGUI gemNameText;
        public Image gemImage;
        public TextMeshProUGUI realMoneyCostText;
        public Button purchaseButton;
    }
}
