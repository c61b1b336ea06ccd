/*
 * Fills and shows a popup for one recorded clan battle from a BattleHeader, and starts its replay
 * when Watch is pressed. Show must run before OnWatchPress, because it stores the header whose
 * match GUID the watch handler uses. Both methods share ReplayUI.viewedBattles. OnWatchPress
 * records a first viewing there, and later Show calls use that entry to reveal the result area.
 */
using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ClanReplayPopupUI : MonoBehaviour
    {
        public ReplayProfileUIItem[] replayProfiles;
        public RectTransform replayItemRect;
        public CanvasGroup replayItemFade;
        public TMPro.TextMeshProUGUI scoreText;
        public TMPro.TextMeshProUGUI vpText;
        public GameObject vpArea;
        public GameObject resultArea;
        public TMPro.TextMeshProUGUI matchTimeText;
        public TMPro.TextMeshProUGUI resultText;
        public UnityEngine.UI.Image tierIcon;
        public UnityEngine.UI.Image buttonImage;
        public Color wonColor;
        public Color lostColor;
        public Color drawColor;
        private BattleHeader header;
        public TMPro.TextMeshProUGUI kingdomText;
        public UnityEngine.UI.Image kingdomImage;

        System.DateTime timeSent;

        public void Show(BattleHeader header)
        {
            this.header = header;

            // Index 1 is chosen only when the local player is players[1]. The swap below then puts
            // that player's destruction points first, takes their victory-point delta, and hands
            // them to replayProfiles[0]. Otherwise every value comes from players[0]'s side.
            int opponentIndex = 0;
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            int player1Dm = header.playerDestructionPoints[0];
            int player2Dm = header.playerDestructionPoints[1];
            int VPDelta = header.playerVictoryPointDelta[0];

            if (header.players[1].PlayerProfileID == pmc.player.PublicProfileID)
            {
                opponentIndex = 1;
                player1Dm = header.playerDestructionPoints[1];
                player2Dm = header.playerDestructionPoints[0];
                VPDelta = header.playerVictoryPointDelta[1];
            }

            resultText.text = string.Empty;

            vpArea.SetActive(false);
            // The result area appears for a battle already in viewedBattles or one the local
            // player took part in. Every other battle keeps it hidden.
            if (ReplayUI.viewedBattles.ContainsKey(header.matchGUID) || header.players[1].PlayerProfileID == pmc.player.PublicProfileID || header.players[0].PlayerProfileID == pmc.player.PublicProfileID)
                resultArea.SetActive(true);
            else
                resultArea.SetActive(false);

            // Takes the higher of the two tiers, with ties going to players[0], and clamps it into
            // the icon list. For example, tiers 3 and 9 with 6 icons give index 5.
            int tierIndex = 0;
            if (header.players[0].Tier >= header.players[1].Tier)
                tierIndex = header.players[0].Tier;
            else
                tierIndex = header.players[1].Tier;

            tierIndex = Mathf.Clamp(tierIndex, 0, SpriteManager.instance.tierIcons.Count - 1);
            tierIcon.sprite = SpriteManager.instance.tierIcons[tierIndex];
            

            scoreText.text = string.Format("{0} - {1}", player1Dm, player2Dm);

            string matchTimeString = UIStringUtils.TimeAgo(header.matchTime);
            matchTimeText.text = matchTimeString;

            // Positive deltas get an explicit plus sign, while zero and negatives use N0
            // formatting. For example, 12 shows "+12" and -3 shows "-3".
            vpText.text = VPDelta > 0 ? "+" + VPDelta : VPDelta.ToString("N0");

            replayProfiles[0].Initialize(pmc, header.players[opponentIndex], header.boostedCard);
            replayProfiles[1].Initialize(pmc, header.players[1-opponentIndex], header.boostedCard);

            // Kingdom follows the same higher-tier rule as the icon, so the banner and name belong
            // to the higher-tier player. The localization key is the KingdomId enum name plus
            // "_Name".
            int kingdom = 0;
            if (header.players[0].Tier >= header.players[1].Tier)
            {
                tierIndex = header.players[0].Tier;
                kingdom = header.players[0].CurrentKingdom;
            }
            else
            {
                tierIndex = header.players[1].Tier;
                kingdom = header.players[1].CurrentKingdom;
            }
            kingdomText.text = I2.Loc.ScriptLocalization.Get(((KingdomId)kingdom) + "_Name");
            kingdomImage.sprite = SpriteManager.instance.kingdomBanners[kingdom];

            this.gameObject.SetActive(true);
        }

        public void Hide()
        {
            this.gameObject.SetActive(false);
        }

        public void OnWatchPress()
        {
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;

            // While the clan hub waits for a friendly battle, only a localized floating message
            // appears. No replay starts and no view is recorded.
            if (pmc.mainMenu.clanScreen.clanHub.waitingForFriendlyBattle)
            {
                pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("FriendlyBattleWaitingError"), Color.white);
                return;
            }

            // Only the first viewing is recorded, with the client's UTC time, and the list is
            // saved at once. This entry is what makes Show reveal the result area next time.
            if (!ReplayUI.viewedBattles.ContainsKey(header.matchGUID))
            {
                ReplayUI.viewedBattles.Add(header.matchGUID, GameMaster.instance.ClientTimeUTC());
                ReplayUI.SaveViewedBattles();
            }

            MainMenuUI.startingPage = 4;
            GameMaster.instance.PlayReplay(header.matchGUID, 0);
        }

        public void SetButtonGreyscale(bool isGreyscale)
        {
            // A null material lets the Image fall back to its default UI material, which removes
            // the greyscale look.
            buttonImage.material = isGreyscale ? SpriteManager.instance.grayscaleMat : null;
        }
    }
}
