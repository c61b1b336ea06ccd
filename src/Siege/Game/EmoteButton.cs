using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One button of the emote grid. Pressing it sends the emote to the opponent, shows it on this
    /// player's side and closes the grid; the button then waits out a short cooldown so emotes
    /// can't be spammed.
    /// </summary>
    public class EmoteButton : MonoBehaviour
    {
        public Image emoteImage;
        public Button button;
        public float cooldown = 2f;

        private float lastEmoteTime = float.MinValue;

        private int emoteIndex;
        private GameSimulationContext context;
        private GameplayUI gameplayUI;

        public void Initialize(int emoteIndex, ICommandForwarder commandForwarder, GameSimulationContext context, int playerId, GameplayUI gameplayUI)
        {
            this.emoteIndex = emoteIndex;
            this.context = context;
            this.gameplayUI = gameplayUI;

            if (emoteImage != null)
            {
                emoteImage.sprite = SpriteManager.instance.currentEmotes[emoteIndex];
            }
        }

        public void OnEmotePress()
        {
            if (context == null || Time.realtimeSinceStartup - lastEmoteTime < cooldown)
            {
                return;
            }
            lastEmoteTime = Time.realtimeSinceStartup;

            if (context.networkMessenger != null)
            {
                context.networkMessenger.SendEmoteMessage(context.lockstepSimulation.LockStepTurnID, emoteIndex);
            }

            gameplayUI.ShowEmote(true, emoteIndex);
            gameplayUI.RaiseUnitButtonContainer();
            gameplayUI.SetCardUnstaging(-1);
            gameplayUI.UnstageEmoteUI();
        }

        private void Update()
        {
            if (button != null)
            {
                button.interactable = Time.realtimeSinceStartup - lastEmoteTime >= cooldown;
            }
        }
    }
}
