/*
 * Drives the in-battle replay controls: pausing, normal or triple speed, switching the viewed
 * player and leaving the replay. Awake caches the menu's auto-retract delay so each speed change
 * can restore it, and hides the controls until ActivateReplayControls shows them. Leaving or
 * disabling resets Time.timeScale to 1 so the rest of the game does not stay paused or sped up.
 */
using UnityEngine;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
	public class ReplayControlUI : MonoBehaviour
	{
		public static ReplayControlUI instance;

		public GameObject uiDisabler;
		public GameObject changeViewpointUI;

		public ExpandingMenuUI expandingMenu;

		long pauseFrame = long.MaxValue;

		private float defaultRetractDelay;

		private void Awake()
		{
			instance = this;
			uiDisabler.SetActive(false);
			changeViewpointUI.SetActive(false);
			defaultRetractDelay = expandingMenu.autoRetractDelay;
		}

		public void ActivateReplayControls()
		{
			uiDisabler.SetActive(true);
			changeViewpointUI.SetActive(true);
		}

		public void DisableReplayControls()
		{
			Time.timeScale = 1f;
			uiDisabler.SetActive(false);
			changeViewpointUI.SetActive(false);
		}

		public void OpenControls()
		{
			expandingMenu.ToggleDisplay();
		}

		public void ExitReplay()
		{
			if (BattleTransitionUI.instance != null)
			{
				BattleTransitionUI.instance.FadeToBlack();
			}

			// Once the battle is left, the replay header list is reloaded.
			GameCoordinator.instance.LeaveBattle();
			GameMaster.instance.pmc.mainMenu.battleScreen.replayPopup.LoadReplayHeaders();
		}

		public void PauseReplay()
		{
			// A time scale of zero freezes time-scaled updates and tweens; audio is paused
			// separately.
			Time.timeScale = 0f;
			expandingMenu.autoRetractDelay = defaultRetractDelay;
			AudioManager.instance.PauseAudio(true);
		}

		public void ReplayNormalSpeed()
		{
			AudioManager.instance.PauseAudio(false);
			Time.timeScale = 1f;
			expandingMenu.autoRetractDelay = defaultRetractDelay;
		}

		public void ReplayFastSpeed()
		{
			AudioManager.instance.PauseAudio(false);
			Time.timeScale = 3f;
			expandingMenu.autoRetractDelay = defaultRetractDelay;
		}

		/// <summary>
		/// Expects the active GameCoordinator to be a ReplayGameCoordinator; otherwise the cast
		/// yields null.
		/// </summary>
		public void ChangeViewpointPlayer()
		{
			(GameCoordinator.instance as ReplayGameCoordinator)
				.ChangeViewpointPlayer();
		}

		public void Update()
		{
			// Escape only exits while the replay controls are active.
			if (uiDisabler.activeInHierarchy)
			{
				// GetKeyDown is true only on the press frame, so ExitReplay runs once per press.
				if (Input.GetKeyDown(KeyCode.Escape))
				{
					ExitReplay();
				}
			}
		}
	}
}
