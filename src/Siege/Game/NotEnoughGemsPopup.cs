using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Tells the player a purchase needs more gems and offers the way to the gem shop.
    /// </summary>
    public class NotEnoughGemsPopup : MonoBehaviour
    {
        public static NotEnoughGemsPopup instance;

        public PopupHandler disabler;

        private PlayerModelCoordinator pmc;

        void Awake()
        {
            instance = this;
        }

        public void ShowPopup(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;
            disabler.Show();
        }

        public void CloseWindow()
        {
            disabler.Hide();
        }

        public void OnGetGemsPress()
        {
            CloseWindow();
            if (pmc != null && pmc.mainMenu != null)
            {
                pmc.mainMenu.GotoGemShopSlow();
            }
        }
    }
}
