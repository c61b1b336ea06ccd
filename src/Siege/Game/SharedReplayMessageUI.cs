using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A replay shared in the clan chat: who shared it, what they said and the two players. Its
    /// button opens the replay's popup, from which it can be watched.
    /// </summary>
    public class SharedReplayMessageUI : MonoBehaviour
    {
        public TextMeshProUGUI label;

        private string replayId;
        private ClanReplayPopupUI replayPopup;

        public void Initialize(ClanMessage message, ClanReplayPopupUI popup)
        {
            replayId = message.ReplayID;
            replayPopup = popup;
            ReplayDisplayPayload display = JsonConvert.DeserializeObject<ReplayDisplayPayload>(message.MessageText);
            label.text = message.PlayerName + ": " + display.ShareMessage + " (" + display.P1DisplayName + " - " + display.P2DisplayName + ")";
        }

        public void OnReplayPress()
        {
            new GetBattleHeaderWebRequest().Send(replayId, replayPopup.Show);
        }
    }
}
