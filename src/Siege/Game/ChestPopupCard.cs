using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One possible bonus card of a chest: its art, how many and the chance.
    /// </summary>
    public class ChestPopupCard : MonoBehaviour
    {
        public Image cardArt;
        public TextMeshProUGUI quantityLabel;
        public TextMeshProUGUI chanceLabel;
        public GameObject content;

        public void SetEmpty()
        {
            content.SetActive(false);
        }

        public void Initialize(int cardId, int quantity, int chance)
        {
            content.SetActive(true);
            SpriteManager.instance.SetCardArt(cardId, cardArt);
            quantityLabel.text = "x" + quantity.ToString("N0");
            chanceLabel.text = chance + "%";
        }
    }
}
