/*
 * Marks where a card may be played: the whole map, per-side zones, owned capture points, the
 * farthest owned capture point, or a player's living bunkers. Each public mode first switches off
 * the other modes' objects and markers, so only one display is active at a time. Markers are
 * cloned from one prefab on the first capture-point or bunker call and reused afterwards. The
 * playable flag picks the paired fill and border colours for the whole map, and SetColor index 1
 * (playable) or 0 for markers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class CardPlayableZone : MonoBehaviour
	{
		public void TurnOnWholeMap(bool isPlayable)
		{
			blueSide.gameObject.SetActive(false);
			redSide.gameObject.SetActive(false);
			wholeMap.gameObject.SetActive(true);
			HideCapturePointHighights();
			HideBunkerHighights();
			UpdateWholeMapColor(isPlayable);
		}

		/// <summary>
		/// Can be called on its own to recolour the whole-map view without changing mode.
		/// </summary>
		public void UpdateWholeMapColor(bool isPlayable)
		{
			wholeMapBorder.color = ((!isPlayable) ? wholeMapUnlayableBorderColor : wholeMapPlayableBorderColor);
			wholeMapFill.color = ((!isPlayable) ? wholeMapUnlayableColor : wholeMapPlayableColor);
		}

		public void TurnOnZoneRestriction()
		{
			blueSide.gameObject.SetActive(true);
			redSide.gameObject.SetActive(true);
			wholeMap.gameObject.SetActive(false);
			HideCapturePointHighights();
			HideBunkerHighights();
		}

		public void HighlightOwnedCapturePoints(int playerIndex, GameSimulationContext context, bool isPlayable)
		{
			// On the first call, caches each capture point's effect and one hidden marker per
			// point. Index j here then matches index j of context.capturePoints on every later
			// call.
			if (capturePoints == null)
			{
				capturePoints = new CapturePointEffect[context.capturePoints.Count];
				capturePointHighlights = new CapturePointHighlight[context.capturePoints.Count];
				for (int i = 0; i < capturePoints.Length; i++)
				{
					CapturePointEffect alwaysUpdateEffect = context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
					capturePoints[i] = alwaysUpdateEffect;
					capturePointHighlights[i] = Object.Instantiate<CapturePointHighlight>(capturePointHighlight);
					// Passing true keeps the clone's world position while it moves under this
					// object.
					capturePointHighlights[i].transform.SetParent(base.transform, true);
					capturePointHighlights[i].gameObject.SetActive(false);
				}
			}
			blueSide.gameObject.SetActive(false);
			redSide.gameObject.SetActive(false);
			wholeMap.gameObject.SetActive(false);
			HideCapturePointHighights();
			HideBunkerHighights();
			for (int j = 0; j < capturePoints.Length; j++)
			{
				// Ownership is read from the cached effect's teamIndex and compared with
				// playerIndex.
				if (capturePoints[j].teamIndex == playerIndex)
				{
					Vector3 position = context.capturePoints[j].Position.ToVector3();
					// Markers sit at height 0.5 over the point's position.
					position.y = 0.5f;
					capturePointHighlights[j].transform.position = position;
					capturePointHighlights[j].gameObject.SetActive(true);
					capturePointHighlights[j].SetColor((!isPlayable) ? 0 : 1);
				}
			}
		}

		/// <summary>
		/// Uses the same one-time setup, then lights only the marker whose cached effect belongs to
		/// the farthest owned point. If the context returns null, no marker is shown.
		/// </summary>
		public void HighlightFarthestOwnedCapturePoint(int playerIndex, GameSimulationContext context, bool isPlayable)
		{
			if (capturePoints == null)
			{
				capturePoints = new CapturePointEffect[context.capturePoints.Count];
				capturePointHighlights = new CapturePointHighlight[context.capturePoints.Count];
				for (int i = 0; i < capturePoints.Length; i++)
				{
					CapturePointEffect alwaysUpdateEffect = context.capturePoints[i].GetAlwaysUpdateEffect<CapturePointEffect>();
					capturePoints[i] = alwaysUpdateEffect;
					capturePointHighlights[i] = Object.Instantiate<CapturePointHighlight>(capturePointHighlight);
					capturePointHighlights[i].transform.SetParent(base.transform, true);
					capturePointHighlights[i].gameObject.SetActive(false);
				}
			}
			blueSide.gameObject.SetActive(false);
			redSide.gameObject.SetActive(false);
			wholeMap.gameObject.SetActive(false);
			HideCapturePointHighights();
			HideBunkerHighights();
			Unit farthestCapturePoint = context.GetFarthestCapturePoint(playerIndex);
			if (farthestCapturePoint != null)
			{
				CapturePointEffect alwaysUpdateEffect2 = farthestCapturePoint.GetAlwaysUpdateEffect<CapturePointEffect>();
				for (int j = 0; j < capturePoints.Length; j++)
				{
					// Matches by effect reference to find the array slot of the farthest point.
					if (capturePoints[j] == alwaysUpdateEffect2)
					{
						Vector3 position = context.capturePoints[j].Position.ToVector3();
						position.y = 0.5f;
						capturePointHighlights[j].transform.position = position;
						capturePointHighlights[j].gameObject.SetActive(true);
						capturePointHighlights[j].SetColor((!isPlayable) ? 0 : 1);
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until the first capture-point call has built the arrays.
		/// </summary>
		private void HideCapturePointHighights()
		{
			if (capturePoints != null)
			{
				for (int i = 0; i < capturePoints.Length; i++)
				{
					capturePointHighlights[i].gameObject.SetActive(false);
				}
			}
		}

		public void HighlightBunkers(int playerIndex, GameSimulationContext context, bool isPlayable)
		{
			if (bunkers == null)
			{
				// Slots are filled in a fixed order: red fore, red back, blue fore, blue back.
				// They are read only on the first call, so later calls check the same Unit
				// objects.
				bunkers = new Unit[4];
				bunkerHighlights = new CapturePointHighlight[bunkers.Length];
				for (int i = 0; i < bunkers.Length; i++)
				{
					switch (i)
					{
					case 0:
						bunkers[i] = context.redForeTowerUnit;
						break;
					case 1:
						bunkers[i] = context.redBackTowerUnit;
						break;
					case 2:
						bunkers[i] = context.blueForeTowerUnit;
						break;
					case 3:
						bunkers[i] = context.blueBackTowerUnit;
						break;
					}
					bunkerHighlights[i] = Object.Instantiate<CapturePointHighlight>(capturePointHighlight);
					bunkerHighlights[i].transform.SetParent(base.transform, true);
					bunkerHighlights[i].gameObject.SetActive(false);
				}
			}
			blueSide.gameObject.SetActive(false);
			redSide.gameObject.SetActive(false);
			wholeMap.gameObject.SetActive(false);
			HideCapturePointHighights();
			HideBunkerHighights();
			for (int j = 0; j < bunkers.Length; j++)
			{
				// Only the player's towers still alive get a marker; with one of the two
				// destroyed, a single marker shows.
				if (bunkers[j].playerIndex == playerIndex && bunkers[j].Alive)
				{
					Vector3 position = bunkers[j].Position.ToVector3();
					position.y = 0.5f;
					bunkerHighlights[j].transform.position = position;
					bunkerHighlights[j].gameObject.SetActive(true);
					bunkerHighlights[j].SetColor((!isPlayable) ? 0 : 1);
				}
			}
		}

		/// <summary>
		/// Does nothing until HighlightBunkers has built the arrays.
		/// </summary>
		private void HideBunkerHighights()
		{
			if (bunkers != null)
			{
				for (int i = 0; i < bunkers.Length; i++)
				{
					bunkerHighlights[i].gameObject.SetActive(false);
				}
			}
		}

		public RectTransform blueSide;

		public RectTransform redSide;

		public RectTransform wholeMap;

		public Image wholeMapBorder;

		public Image wholeMapFill;

		public CapturePointHighlight capturePointHighlight;

		public Color wholeMapPlayableColor;

		public Color wholeMapUnlayableColor;

		public Color wholeMapPlayableBorderColor;

		public Color wholeMapUnlayableBorderColor;

		private CapturePointEffect[] capturePoints;

		private CapturePointHighlight[] capturePointHighlights;

		private Unit[] bunkers;

		private CapturePointHighlight[] bunkerHighlights;
	}
}
