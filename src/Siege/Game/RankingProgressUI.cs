/*
 * Fills one leaderboard row and, on request, animates it the first time it is scrolled to the
 * center. Init sets the visuals, compares the row's rank with the rank stored in PlayerPrefs under
 * previousKey, and writes the new ranking back for the next visit. For the two top-list keys a
 * whole JSON board is stored and the row is looked up by its id; for any other key a single int
 * rank is stored. OnScrollCentered then plays the count-up and punch sequence once, and only the
 * first-place shine on later centerings.
 */
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dalvodor.Siege.SharedDataDefinitions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	public class RankingProgressUI : MonoBehaviour, IInfiniteScrollChild
	{
		public Text nameLabel;
		public TextMeshProUGUI vpLabel;
		public TextMeshProUGUI rankLabel;

		public TextMeshProUGUI diffLabel;

		public Image rankingBackground;
		public Sprite firstPlaceBackgroundSprite;
		public Sprite defaultBackgroundSprite;

		public GameObject firstPlaceIcon;

		public GameObject upArrow;
		public GameObject downArrow;

		public GameObject diffContainer;

		public Color firstPlaceColor;
		public Color defaultColor;

		public RectTransform firstPlaceShineRect;
		public ParticleSystem firstPlaceShineEffect;
		public float shineStartPos = -120f;
		public float shineEndPos = 600f;

		public AnimationCurve firstPlaceShineCurve;

		public float vpCountDuration = 1f;

		public float punchDuration = 0.4f;

		public float vpPunchScale = 0.2f;
		public float namePunchScale = 0.3f;
		public float rankPunchScale = 0.4f;

		public float shineMoveDuration = 0.5f;

		/// <summary>
		/// Not cleared by Init, so a reused row plays the full sequence only on its first
		/// centering.
		/// </summary>
		private bool firstScrollCenterComplete;

		private Sequence firstViewedSequence;

		private int currentVP;
		private int finalVP;

		/// <summary>
		/// rank is zero-based: 0 is first place and is shown with the crown icon and no number.
		/// </summary>
		public void Init(string name, int rank, int vp, string previousKey, bool seasonChanged, JArray lbData)
		{
			if (rank == 0)
			{
				firstPlaceIcon.SetActive(true);
				rankingBackground.sprite = firstPlaceBackgroundSprite;
				rankingBackground.color = firstPlaceColor;
			}
			else
			{
				firstPlaceIcon.SetActive(false);
				rankingBackground.sprite = defaultBackgroundSprite;
				rankingBackground.color = defaultColor;
			}

			if (rankLabel != null)
			{
				rankLabel.gameObject.SetActive(rank != 0);
				rankLabel.text = (rank + 1).ToString();
			}

			vpLabel.text = vp.ToString();

			nameLabel.text = name;
			rankingBackground.color = rank == 0 ? firstPlaceColor : defaultColor;

			if (diffContainer != null)
			{
				// The id comes from the current board's entry at this rank, using PublicProfileID
				// for players and id for clans; without a matching entry the id is empty.
				int previousRank = GetPreviousRank(previousKey, name, lbData != null && lbData.Count > 0 && rank >= 0 && rank < lbData.Count ? lbData[rank].Value<string>(previousKey == "PreviousTopRanking" ? "PublicProfileID" : "id") : string.Empty);
				// A negative difference already formats with its own minus sign. Example: previous
				// 5, now 2 gives "+3" and the up arrow; previous 2, now 5 gives "-3" and the down
				// arrow.
				string rankDiff = previousRank > rank ? "+" + (previousRank - rank) : (previousRank - rank).ToString();
				diffLabel.text = previousRank != -1 && previousRank != rank ? rankDiff : string.Empty;
				upArrow.SetActive(false);
				downArrow.SetActive(false);
				if (rank < previousRank)
				{
					upArrow.SetActive(true);
					diffLabel.color = upArrow.GetComponent<Image>().color;
				}
				if (rank > previousRank)
				{
					downArrow.SetActive(true);
					diffLabel.color = downArrow.GetComponent<Image>().color;
				}
				// With no stored history previousRank is -1, so the down arrow may be enabled, but
				// the container stays hidden; a season change hides it as well.
				diffContainer.SetActive(previousRank != -1 && previousRank != rank && !seasonChanged);

				switch (previousKey)
				{
					case "PreviousTopRanking":
					case "PreviousTopClan":
						// Saves the whole current board so the next visit can find each entry's
						// previous index; this runs only for the last row, so the earlier rows'
						// lookups read the older data.
						if (lbData == null || rank >= lbData.Count - 1)
						{
							PlayerPrefs.SetString(previousKey, JsonConvert.SerializeObject(lbData));
						}
						break;
					default:
						PlayerPrefs.SetInt(previousKey, rank);
						break;
				}
			}

			// The label is reset to "0" here and only counts up to vp once the first-center
			// sequence runs.
			currentVP = 0;
			finalVP = vp;
			vpLabel.text = "0";

			gameObject.SetActive(true);
		}

		public void OnScrollCentered()
		{
			if (!firstScrollCenterComplete)
			{
				OnFirstScrollCenter();
			}
			else if (firstPlaceIcon.activeSelf)
			{
				ShowFirstPlaceShine();
			}

			firstScrollCenterComplete = true;
		}

		/// <summary>
		/// The steps play one after another: VP count-up, VP punch, name punch, then the crown or
		/// rank-number punch. For first place the shine sweep is joined, so it runs at the same
		/// time as the crown punch.
		/// </summary>
		public void OnFirstScrollCenter()
		{
			firstViewedSequence = DOTween.Sequence();

			// Tweens the int field and pushes each intermediate value into the label.
			Tweener scoreAnimation = DOTween.To(() => currentVP, x => currentVP = x, finalVP, vpCountDuration).OnUpdate(() => vpLabel.text = currentVP.ToString());
			firstViewedSequence.Append(scoreAnimation);

			Tweener vpScaleTween = vpLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * vpPunchScale, punchDuration, 5, 1f);
			firstViewedSequence.Append(vpScaleTween);

			Tweener nameScaleTween = nameLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * namePunchScale, punchDuration, 5, 1);
			firstViewedSequence.Append(nameScaleTween);

			if (firstPlaceIcon.activeSelf)
			{
				firstViewedSequence.AppendCallback(() => { firstPlaceShineEffect.Play(); });

				Tweener rankScaleTween = firstPlaceIcon.GetComponent<RectTransform>().DOPunchScale(Vector3.one * rankPunchScale, punchDuration, 5, 1f);
				firstViewedSequence.Append(rankScaleTween);

				firstPlaceShineRect.anchoredPosition = new Vector2(shineStartPos, firstPlaceShineRect.anchoredPosition.y);
				Tweener firstPositionShineTween = firstPlaceShineRect.DOAnchorPosX(shineEndPos, shineMoveDuration).SetEase(firstPlaceShineCurve);
				firstViewedSequence.Join(firstPositionShineTween);
			}
			else
			{
				Tweener rankScaleTween = rankLabel.GetComponent<RectTransform>().DOPunchScale(Vector3.one * rankPunchScale, punchDuration, 5, 1f);
				firstViewedSequence.Append(rankScaleTween);
			}
		}

		private void ShowFirstPlaceShine()
		{
			firstPlaceShineEffect.Play();
			firstPlaceShineRect.anchoredPosition = new Vector2(shineStartPos, firstPlaceShineRect.anchoredPosition.y);
			Tweener firstPositionShineTween = firstPlaceShineRect.DOAnchorPosX(shineEndPos, shineMoveDuration).SetEase(firstPlaceShineCurve);
		}

		/// <summary>
		/// Returns the stored zero-based index of the entry whose id matches, or -1 when nothing is
		/// stored or no entry matches. For other keys the stored int is returned, also -1 if
		/// absent.
		/// </summary>
		private int GetPreviousRank(string key, string name, string id = "")
		{
			switch (key)
			{
				case "PreviousTopRanking":
					string previousTopRankString = PlayerPrefs.GetString(key, string.Empty);
					if (string.IsNullOrEmpty(previousTopRankString))
					{
						return -1;
					}

					JArray previousTopRankList = JsonConvert.DeserializeObject<JArray>(previousTopRankString);
					if (previousTopRankList != null && previousTopRankList.Count > 0)
					{
						for (int i = 0; i < previousTopRankList.Count; ++i)
						{
							if (previousTopRankList[i].Value<string>("PublicProfileID") == id)
							{
								return i;
							}
						}
					}

					return -1;
				case "PreviousTopClan":
					string previousTopClanString = PlayerPrefs.GetString(key, string.Empty);
					if (string.IsNullOrEmpty(previousTopClanString))
					{
						return -1;
					}

					JArray previousTopClanList = JsonConvert.DeserializeObject<JArray>(previousTopClanString);
					if (previousTopClanList != null && previousTopClanList.Count > 0)
					{
						for (int i = 0; i < previousTopClanList.Count; ++i)
						{
							if (previousTopClanList[i].Value<string>("id") == id)
							{
								return i;
							}
						}
					}

					return -1;
				default:
					return PlayerPrefs.GetInt(key, -1);
			}
		}

	}
}
