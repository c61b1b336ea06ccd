/*
 * Builds the clan menu's child screens under this object and switches between them. Initialize
 * must run first: it stores the coordinator and creates each child screen, which the Show methods
 * and RefreshUI then toggle. ShowHomeScreen routes by player state: below level 2 to the locked
 * label, with no clan ID to the browser, and otherwise to the hub. RefreshUI updates whichever
 * parts are visible. It also re-runs that routing when the player's level or clan membership no
 * longer matches the screen shown.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ClanUI : MonoBehaviour
    {
        public Canvas canvas;
        public enum ClanMenuTab { ClanHub, ClanBrowserRight, ClanBrowserLeft, ClanInfo, ClanCreation, ClanOptions };
        public GameObject headerPrefab;
        public LockedClanLabel lockedScreenPrefab;
        public ClanHubUI clanHubPrefab;
        public BrowseClansUI browseClansPrefab;
        public ClanInfoUI clanInfoPrefab;
        public ClanCreationOptionsUI clanCreationPrefab;
        public ClanCreationOptionsUI clanOptionsPrefab;
        public GameObject friendlyBattlePrefab;
        public DonationSelectionUI cardRequestPrefab;

        public ListSelectionUI languageSelectionPrefab;

        public float tabPunchScale;
        public float tabPunchDuration;
        public int tabPunchVibrato;
        public float tabPunchElasticity;

        /// <summary>
        /// These child screen instances stay null until Initialize creates them, and every Show and
        /// Refresh method reads them.
        /// </summary>
        public GameObject header { get; set; }
        public LockedClanLabel lockedScreen { get; set; }
        public ClanHubUI clanHub { get; set; }
        public BrowseClansUI clanBrowser { get; set; }
        public ClanInfoUI clanInfo { get; set; }
        public ClanCreationOptionsUI clanCreation { get; set; }
        public ClanCreationOptionsUI clanOptions { get; set; }
        public GameObject friendlyBattleUI { get; set; }
        public DonationSelectionUI donationSelectionUI { get; set; }
        public ListSelectionUI selectionUI { get; set; }

        private PlayerModelCoordinator pmc;

        /// <summary>
        /// Create all needed prefabs for the clan UI.
        /// </summary>
        /// <param name="pmc"></param>
        public void Initialize(PlayerModelCoordinator pmc)
        {
            this.pmc = pmc;

            //Instantiate empty UI objects
            if (header == null)
            {
                header = GameObject.Instantiate(headerPrefab, transform);
                // Forces unit local scale under this transform, whatever the prefab root's scale
                // was.
                header.transform.localScale = Vector3.one;
            }
            if (lockedScreen == null)
            {
                lockedScreen = GameObject.Instantiate(lockedScreenPrefab, transform);
                lockedScreen.transform.localScale = Vector3.one;
            }

            if (clanHub == null)
            {
                clanHub = GameObject.Instantiate(clanHubPrefab, transform);
                clanHub.transform.localScale = Vector3.one;
            }
            if (clanBrowser == null)
            {
                clanBrowser = GameObject.Instantiate(browseClansPrefab, transform);
                clanBrowser.transform.localScale = Vector3.one;
            }
            if (clanInfo == null)
            {
                clanInfo = GameObject.Instantiate(clanInfoPrefab, transform);
                clanInfo.transform.localScale = Vector3.one;
            }
            if (clanCreation == null)
            {
                clanCreation = GameObject.Instantiate(clanCreationPrefab, transform);
                clanCreation.transform.localScale = Vector3.one;
            }
            if (clanOptions == null)
            {
                clanOptions = GameObject.Instantiate(clanOptionsPrefab, transform);
                clanOptions.transform.localScale = Vector3.one;
            }
            if (friendlyBattleUI == null)
            {
                friendlyBattleUI = GameObject.Instantiate(friendlyBattlePrefab, transform);
                friendlyBattleUI.transform.localScale = Vector3.one;
            }
            if (donationSelectionUI == null)
            {
                donationSelectionUI = GameObject.Instantiate(cardRequestPrefab, transform);
                donationSelectionUI.transform.localScale = Vector3.one;
            }
            if (selectionUI == null)
            {
                selectionUI = GameObject.Instantiate(languageSelectionPrefab, transform);
                selectionUI.transform.localScale = Vector3.one;
            }

            // The hub is handed the single donation selection instance created above, so this
            // assignment must come after both exist.
            clanHub.donationSelectionUI = donationSelectionUI;

            ShowHomeScreen();
            // A player in a clan, whichever screen shows, has the clan's chat and its old messages.
            pmc.ConnectClanChat();
            pmc.GetOldClanMessages();
        }

        /// <summary>
        /// Determine state if the player is in a clan or not.
        /// </summary>
        public void ShowHomeScreen()
        {
            // Before Initialize there is no coordinator, so this call returns without changing any
            // screen.
            if (pmc == null)
                return;
            Player player = pmc.player;
            // Below level 2, only the locked label is turned on, and no other screen is hidden
            // here.
            if(player.PlayerProgress.Level < 2)
            {
                lockedScreen.gameObject.SetActive(true);
                return;
            }

            // A null or empty ClanID means no clan, so the browser is shown instead of the hub.
            if (string.IsNullOrEmpty(pmc.player.ClanID))
            {
                ShowClanBrowser();
                return;
            }

            ShowClanHub();
        }

        public void ShowClanBrowser()
        {
            // The hub goes with the clan; the options and creation screens keep their state.
            clanInfo.Hide();
            clanHub.gameObject.SetActive(false);
            clanBrowser.Show();
            lockedScreen.gameObject.SetActive(false);
        }
        public void ShowClanHub()
        {
            // Hides every other screen, including options and creation, before the hub is shown.
            clanInfo.Hide();
            clanBrowser.Hide();
            clanOptions.Hide();
            clanCreation.Hide();
            lockedScreen.gameObject.SetActive(false);
            clanHub.Show();
        }
        public void ShowClanInfo(ClanInfoPayload clanInfoPayload)
        {
            // Both payload handlers clear ClanEntryUI's static outstanding-request flag before
            // they use the payload.
            ClanEntryUI.outstandingClanInfoRequest = false;
            clanInfo.Show(pmc, clanInfoPayload);
        }
        public void ShowChestInfo(ClanInfoPayload clanInfoPayload)
        {
            ClanEntryUI.outstandingClanInfoRequest = false;
            // The same payload refreshes the info screen and then opens the hub's chest view.
            clanInfo.RefreshUI(clanInfoPayload);
            clanHub.clanChestUI.Show(pmc, clanInfoPayload);
        }
        public void ShowClanOptions()
        {
            clanOptions.Show(pmc);
        }
        public void ShowClanCreation()
        {
            clanCreation.Show(pmc);
        }


        /// <summary>
        /// Refresh the locked out screen.
        /// </summary>
        public void RefreshUI()
        {
            lockedScreen.RefreshUI();

            // The banner refreshes only while the hub is active, and the chest only while both the
            // hub and the chest are active.
            if (clanHub.gameObject.activeInHierarchy)
            {
                clanHub.RefreshClanBanner();
            }
            if (clanHub.gameObject.activeInHierarchy && clanHub.clanChestUI.gameObject.activeInHierarchy)
            {
                clanHub.clanChestUI.RefreshUI();
            }
            
            // Re-routes when the shown screen is stale: either the locked label is up but the
            // level has reached 2, or the player has a clan ID but the hub is hidden. For example,
            // a player with no clan who reaches level 2 goes to the browser with no chat calls. A
            // player who has just joined a clan goes to the hub, and chat is reconnected with old
            // messages fetched.
            if ((lockedScreen.gameObject.activeInHierarchy && pmc.player.PlayerProgress.Level >= 2) ||
                (!string.IsNullOrEmpty(pmc.player.ClanID) && !clanHub.gameObject.activeInHierarchy))
            {
                ShowHomeScreen();
                if (!string.IsNullOrEmpty(pmc.player.ClanID))
                {
                    pmc.ConnectClanChat();
                    pmc.GetOldClanMessages();
                }
            }
        }
    }
}
