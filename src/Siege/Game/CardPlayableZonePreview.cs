/*
 * Previews a player's playable zone by placing it at the interpolated zone depth, fading it in on
 * Show and, after a delay, out on Hide. Initialize must run first, because it sets the delay and
 * fade lengths. Show and Hide each stop the other's running fade. The visible, fadingIn and
 * fadingOut flags keep a fade from restarting while one is in progress.
 */
using System.Collections;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class CardPlayableZonePreview : MonoBehaviour
	{
		public bool visible { get; private set; }

		public void Initialize(int playZoneChangeDelay)
		{
			fadeOutDelayDuration = (float)playZoneChangeDelay / 1000f;
			// The delay arrives in milliseconds, and the fade lasts half of it; for example, 2000
			// gives a 2 s delay and a 1 s fade.
			fadeDuration = fadeOutDelayDuration * 0.5f;
			extendedZoneOffset = 48f;
			extendedZoneMaxZ = 65f;
		}

		public void UpdatePlayableZonePreview(int playerIndex)
		{
			Vector3 vector = new Vector3(0f, 0.5f, 0f);
			vector.z = GameCoordinator.instance.GetInterpolatedPlayZonePosition(playerIndex);
			base.transform.position = vector;
			extendedZone.localPosition = new Vector3(0f, 0f, extendedZoneOffset);
			// The extended zone sits 48 units ahead in local space; if its world z passes ±65 it
			// is clamped, so 70 becomes 65.
			if (Mathf.Abs(extendedZone.position.z) > extendedZoneMaxZ)
			{
				Vector3 position = extendedZone.position;
				position.z = Mathf.Clamp(position.z, -extendedZoneMaxZ, extendedZoneMaxZ);
				extendedZone.position = position;
			}
		}

		public void Show(bool zoneIncreasing, bool zoneDecreasing)
		{
			if (fadeOutCoroutine != null)
			{
				StopCoroutine(fadeOutCoroutine);
				fadeOutCoroutine = null;
				fadingOut = false;
			}
			// Arrows turn 180 degrees when only increasing and reset when only decreasing;
			// otherwise their rotation is left as it was.
			if (zoneIncreasing && !zoneDecreasing)
			{
				for (int i = 0; i < arrowGroups.Length; i++)
				{
					arrowGroups[i].transform.localEulerAngles = new Vector3(0f, 0f, 180f);
				}
			}
			else if (!zoneIncreasing && zoneDecreasing)
			{
				for (int j = 0; j < arrowGroups.Length; j++)
				{
					arrowGroups[j].transform.localEulerAngles = Vector3.zero;
				}
			}
			// If Show cancels a fade-out partway, visible is still true, so no fade-in starts and
			// alpha stays where the fade-out left it.
			if (!visible && !fadingIn)
			{
				fadeInCoroutine = StartCoroutine(FadeIn());
			}
		}

		private IEnumerator FadeIn()
		{
			float fadeProgress = 0f;
			this.fadingIn = true;
			this.visible = true;
			// The last step can push t past 1, which Mathf.Lerp clamps.
			while (fadeProgress <= fadeDuration)
			{
				fadeProgress += Time.deltaTime;
				float t = fadeProgress / fadeDuration;
				mainGroup.alpha = Mathf.Lerp(0f, 1f, t);
				yield return null;
			}
			this.fadingIn = false;
			yield break;
		}

		public void Hide(bool immediately = false)
		{
			if (fadeInCoroutine != null)
			{
				StopCoroutine(fadeInCoroutine);
				fadeInCoroutine = null;
				fadingIn = false;
			}
			if (immediately)
			{
				mainGroup.alpha = 0f;
				visible = false;
			}
			else if (fadeOutCoroutine == null)
			{
				fadeOutCoroutine = StartCoroutine(FadeOut());
			}
		}

		private IEnumerator FadeOut()
		{
			// The wait happens before fadingOut is set.
			yield return new WaitForSeconds(fadeOutDelayDuration);
			float fadeProgress = 0f;
			this.fadingOut = true;
			while (fadeProgress <= fadeDuration)
			{
				fadeProgress += Time.deltaTime;
				float t = fadeProgress / fadeDuration;
				mainGroup.alpha = Mathf.Lerp(1f, 0f, t);
				yield return null;
			}
			this.fadingOut = false;
			// Visibility and the handle are cleared only here, so a Show during the wait or the
			// fade can still cancel it.
			visible = false;
			fadeOutCoroutine = null;
			yield break;
		}

		public CanvasGroup mainGroup;

		public Transform extendedZone;

		public Transform[] arrowGroups;

		private float fadeOutDelayDuration;

		private bool fadingIn;

		private bool fadingOut;

		private float fadeDuration;

		private float extendedZoneOffset;

		private float extendedZoneMaxZ;

		private Coroutine fadeInCoroutine;

		private Coroutine fadeOutCoroutine;
	}
}
