/*
 * Persistent singleton that shows and hides two overlays, an issue overlay and a waiting overlay.
 * Each overlay is paired with a main menu scroll lock under its own key, -20 and -30. Awake keeps
 * the first instance across scene loads and destroys later copies, and OnDestroy releases both
 * locks.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class NetworkIssueDisplay : MonoBehaviour
	{
		public static NetworkIssueDisplay instance;
		public GameObject disabler;
		public GameObject waitingDisabler;

		private void Awake()
		{
			// A later copy destroys itself and returns before it can overwrite instance.
			if (instance != null)
			{
				Destroy(gameObject);
				return;
			}

			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		private void OnDestroy()
		{
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -20);
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -30);
			}
		}

		/// <summary>
		/// Unlike ShowWaitingDisplay, this has no early return, so each call sets the lock again.
		/// </summary>
		public void ShowIssueDisplay()
		{
			disabler.SetActive(true);
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -20);
			}
		}

		public void HideIssueDisplay()
		{
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -20);
			}
			disabler.SetActive(false);
		}

		public bool IssueDisplayVisible()
		{
			return disabler.activeSelf;
		}

		/// <summary>
		/// Returns early when already visible, so the -30 lock is taken once per showing.
		/// </summary>
		public void ShowWaitingDisplay()
		{
			if (waitingDisabler.activeSelf)
			{
				return;
			}
			waitingDisabler.SetActive(true);
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(true, -30);
			}
		}

		/// <summary>
		/// Returns early when already hidden, so the -30 lock is released only once per showing.
		/// </summary>
		public void HideWaitingDisplay()
		{
			if (!waitingDisabler.activeSelf)
			{
				return;
			}
			if (GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null)
			{
				GameMaster.instance.pmc.mainMenu.SetScrollLock(false, -30);
			}
			waitingDisabler.SetActive(false);
		}
	}
}
