using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// References of one gold package in the shop.
    /// </summary>
    [Serializable]
    public class GoldUIItem
    {
        public TextMeshProUGUI gemCostText;
        public TextMeshProUGUI goldAmountText;
        public TextMeshProUGUI goldNameText;
        public Image goldImage;
        public GameObject discountSection;
        public TextMeshProUGUI discountText;
    }
}
