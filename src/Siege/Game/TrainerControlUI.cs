/*
 * Shows and hides the trainer control overlay and gives Escape a two-press exit. While the overlay
 * is active, the first press opens the exit menu. A second press, made while that menu's retract
 * is still in its delaying state, fades to black if a transition UI exists and then leaves the
 * battle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
    public class TrainerControlUI : MonoBehaviour
    {

        public static TrainerControlUI instance;

        public GameObject uiDisabler;
        public ExpandingMenuUI exitMenuExpander;

        void Awake()
        {
            // The static reference is overwritten by every Awake, so the last instance awakened is
            // the one others reach.
            instance = this;
            uiDisabler.SetActive(false);
        }

        public void ActivateTrainerControls(){
			uiDisabler.SetActive(true);
        }

        public void DisableTrainerControls(){
            uiDisabler.SetActive(false);
        }

        public void ExitTrainer()
        {
            if( BattleTransitionUI.instance != null )
            {
				BattleTransitionUI.instance.FadeToBlack();
            }
			GameCoordinator.instance.LeaveBattle();
        }

        public void Update(){
            
            // Escape is ignored unless the overlay is active in the hierarchy, and a press during
            // any other retract state does nothing.
            if( uiDisabler.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape) ) {
                // this is the second click. 
                if( exitMenuExpander.retractState == ExpandingMenuUI.AnimState.Delaying ) {
                    ExitTrainer();
                }
                // this is the first click
				else if( exitMenuExpander.retractState == ExpandingMenuUI.AnimState.None ) {
                    exitMenuExpander.ToggleDisplay();
                }
            }
        }

    }
}
