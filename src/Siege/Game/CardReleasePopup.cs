/*
 * Plays an animated popup that presents a newly released card: the card flies in and strikes, then
 * contracts and is revealed, and finally the dismiss button fades in. Show builds one DOTween
 * sequence that ends at the position, rotation and alphas captured in Awake, so Awake must run
 * before Show. Cards that arrive while the popup is displayed are queued, and Hide brings up the
 * first queued card after tearing down the current one. SkipOpenSequence jumps straight to the
 * sequence's end state. The main menu scroll lock is set in Show and released in Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class CardReleasePopup : MonoBehaviour
	{

		public static CardReleasePopup instance;

		public DeckBuildingCardUI newCard;
		public PopupHandler disabler;
		public RectTransform card;
		public Canvas cardCanvas, headerCanvas;
		public Vector2 cardStartPos;
		public float cardMoveDuration;
		public AnimationCurve cardMoveXCurve, cardMoveYCurve;
		public float cardStartScale;
		public AnimationCurve cardScaleCurve;
		public float cardRotation;
		public float cardContractDuration;
		public AnimationCurve cardPunchCurve;
		public ParticleSystem cardHitEffect, cardHitImpactEffect, cardRevealEffect;
		public ParticleSystem[] cardNameEffects;
		public Button button;
		public RectTransform buttonRoot;
		public CanvasGroup buttonCanvasGroup;
		public float headerFadeDuration;
		public CanvasGroup headerCanvasGroup;
		public float footerFadeDuration;
		public CanvasGroup footerCanvasGroup;
		public string cardHitSound, cardRevealSound;
		/// <summary>
		/// Card ids waiting for their turn. Show(cardQueue[0]) leaves the entry in place, and Hide
		/// removes it once that card's own popup closes.
		/// </summary>
		private List<int> cardQueue = new List<int>();

		int theCard;

		Sequence cardShowSequence;
		Vector2 cardFinalPos;
		Vector3 cardFinalRot;
		float headerAlpha, footerAlpha;

		Color dimmerColor;

		/// <summary>
		/// Set when the sequence starts and cleared only when SkipOpenSequence kills it.
		/// </summary>
		bool showSequencePlaying = false;

		/// <summary>
		/// Stays true from any non-tutorial Show call, including one that only queues, until Hide
		/// runs.
		/// </summary>
		public bool pendingNewCardReleasePopup { get; set; }

		void Awake()
		{
			instance = this;
			// The card's scene layout is captured once as the target pose, because Show overwrites
			// position, scale, rotation and alpha before animating back to these values.
			cardFinalPos = card.anchoredPosition;
			cardFinalRot = card.localEulerAngles;
			headerAlpha = headerCanvasGroup.alpha;
			footerAlpha = footerCanvasGroup.alpha;
		}

		public void Show( int theNewCard )
		{
			// During a tutorial the card is dropped entirely, not queued.
			if( TutorialUI.activeTutorial != Tutorial.None )
			{
				return;
			}
			pendingNewCardReleasePopup = true;
			if( disabler.IsDisplayed )
			{
				// Returns before theCard changes, so the popup already on screen keeps its card.
				cardQueue.Add( theNewCard );
				return;
			}
			theCard = theNewCard;
			newCard.Initialize( GameMaster.instance.pmc, GameMaster.instance.MetaRuleset.GetCardRule( theNewCard ), GameMaster.instance.BattleRuleset.GetCardRule( theNewCard ), 0, DeckBuildingCardUI.DisplayLocation.Deck );
			newCard.manaCostBlock.SetActive( false );
			disabler.Show();
			cardCanvas.enabled = true;

			// Kills any earlier sequence so two tweens never drive the same transforms.
			if( cardShowSequence != null )
			{
				cardShowSequence.Kill();
				cardShowSequence = null;
			}
			cardShowSequence = DOTween.Sequence();

			card.anchoredPosition = cardStartPos;
			cardShowSequence.Append( card.DOAnchorPosX( cardFinalPos.x, cardMoveDuration ).SetEase( cardMoveXCurve ) );
			cardShowSequence.Join( card.DOAnchorPosY( cardFinalPos.y, cardMoveDuration ).SetEase( cardMoveYCurve ) );

			card.localScale = Vector3.one * cardStartScale;
			cardShowSequence.Join( card.DOScale( Vector3.one, cardMoveDuration ).SetEase( cardScaleCurve ) );
			// Starts rotated back by cardRotation, and the relative rotate below adds it again.
			// For example, with a final z of 0 and cardRotation of 30, the card starts at -30 and
			// ends at 0.
			card.localEulerAngles = new Vector3( cardFinalRot.x, cardFinalRot.y, cardFinalRot.z - cardRotation );
			cardShowSequence.Join( card.DORotate( new Vector3( 0, 0, cardRotation ), cardMoveDuration, RotateMode.LocalAxisAdd ).SetEase( Ease.InQuad ) );

			headerCanvasGroup.gameObject.transform.localScale = Vector3.zero;
			cardShowSequence.Join( headerCanvasGroup.gameObject.transform.DOScale( Vector3.one, cardMoveDuration ).SetEase( Ease.OutBack ) );
			headerCanvasGroup.alpha = 0;
			// The delay makes the header fade finish with the move. With a move of 0.6 and a fade
			// of 0.2, the fade runs from 0.4 to 0.6.
			cardShowSequence.Join( headerCanvasGroup.DOFade( headerAlpha, headerFadeDuration ).SetDelay( cardMoveDuration - headerFadeDuration ).SetEase( Ease.InSine ) );

			cardShowSequence.AppendCallback( delegate ()
			{
				cardHitEffect.Play();
				cardHitImpactEffect.Play();
				AudioManager.instance.PlayUISound( cardHitSound, 1.0f );
			} );
			// Punches the scale up by 15% with 10 vibrations over headerFadeDuration, then holds
			// for one second.
			cardShowSequence.Append( card.DOPunchScale( Vector3.one * 0.15f, headerFadeDuration, 10, 1.0f ) );
			cardShowSequence.AppendInterval( 1.0f );

			// Shrinks to 85%; the step below scales back to full size along cardPunchCurve while
			// the footer fades in.
			cardShowSequence.Append( card.DOScale( Vector3.one * 0.85f, cardContractDuration ) );

			cardShowSequence.AppendCallback( delegate ()
			{
				cardRevealEffect.Play();
				AudioManager.instance.PlayUISound( cardRevealSound, 1.0f );
			} );

			footerCanvasGroup.alpha = 0;
			cardShowSequence.Append( footerCanvasGroup.DOFade( footerAlpha, footerFadeDuration ).SetEase( Ease.InSine ) );
			cardShowSequence.Join( card.DOScale( Vector3.one, footerFadeDuration ).SetEase( cardPunchCurve ) );

			cardShowSequence.AppendCallback( delegate ()
			{
				for( int i = 0; i < cardNameEffects.Length; i++ )
				{
					cardNameEffects[i].Play();
				}
			} );
			cardShowSequence.AppendInterval( 1.0f );

			// The button stays disabled until its fade-in completes, so it cannot be pressed
			// mid-animation.
			button.enabled = false;
			buttonCanvasGroup.alpha = 0;
			cardShowSequence.Append( buttonCanvasGroup.DOFade( 1.0f, footerFadeDuration ).OnComplete( delegate
			{
				button.enabled = true;
			} ) );

			buttonRoot.localScale = Vector3.one * 0.25f;
			cardShowSequence.Join( buttonRoot.DOScale( 1.0f, footerFadeDuration ).SetEase( Ease.OutBack ) );

			cardShowSequence.Play();
			showSequencePlaying = true;

			GameMaster.instance.pmc.mainMenu.SetScrollLock( true, -90 );
		}

		public void SkipOpenSequence()
		{
			if( !showSequencePlaying ) // Don't do this unnecessarily
			{
				return;
			}
			if( cardShowSequence != null )
			{
				cardShowSequence.Kill();
				cardShowSequence = null;
				showSequencePlaying = false;
			}

			// Writes the same end values the sequence would have reached.
			card.anchoredPosition = cardFinalPos;
			card.localEulerAngles = cardFinalRot;
			card.localScale = Vector3.one;

			headerCanvasGroup.alpha = headerAlpha;
			footerCanvasGroup.alpha = footerAlpha;

			cardHitEffect.Stop();
			cardHitEffect.Clear();
			cardHitImpactEffect.Stop();
			cardHitImpactEffect.Clear();

			// Starts the reveal effect and sound only if they are not already running, so a late
			// skip does not restart them.
			if( !cardRevealEffect.isPlaying )
			{
				cardRevealEffect.Play();
				AudioManager.instance.PlayUISound( cardRevealSound, 1.0f );
			}

			for( int i = 0; i < cardNameEffects.Length; i++ )
			{
				cardNameEffects[i].Stop();
				cardNameEffects[i].Clear();
			}

			button.enabled = true;
			buttonCanvasGroup.alpha = 1.0f;
			buttonRoot.localScale = Vector3.one;
		}

		public void ClickCard()
		{
			// The info panel always opens the card at level 0.
			PublicCard fullCard = new PublicCard() { CardId = theCard, Level = 0 };
			GameMaster.instance.pmc.mainMenu.infoPanel.InitializeCardUI( fullCard, false );
		}

		public void Hide()
		{
			// Removes the card now closing from the queue if it came from there.
			if( cardQueue.Contains( theCard ) )
			{
				cardQueue.Remove( theCard );
			}
			disabler.Hide();
			if( cardShowSequence != null )
			{
				cardShowSequence.Kill();
				cardShowSequence = null;
			}
			cardCanvas.enabled = false;
			cardHitEffect.Stop();
			cardHitEffect.Clear();
			cardHitImpactEffect.Stop();
			cardHitImpactEffect.Clear();
			cardRevealEffect.Stop();
			cardRevealEffect.Clear();
			for( int i = 0; i < cardNameEffects.Length; i++ )
			{
				cardNameEffects[i].Stop();
				cardNameEffects[i].Clear();
			}
			pendingNewCardReleasePopup = false;

			GameMaster.instance.pmc.mainMenu.SetScrollLock( false, -90 );

			// Brings up the next queued card, which sets the pending flag and scroll lock again.
			if( cardQueue.Count > 0 )
			{
				Show( cardQueue[0] );
			}
		}
	}
}
