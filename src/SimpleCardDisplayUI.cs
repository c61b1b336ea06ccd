/*
 * Holds references for a simple card view and slides it off-screen with a DOTween tween.
 */
using UnityEngine;
using UnityEngine.UI;

using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using DG.Tweening;

public class SimpleCardDisplayUI : MonoBehaviour
{
    public Image border;
    public Image art;
    public Text title;
    public Text description;
    public Text manaCost;

    private Tweener offScreen;

    public void InitializeValues(Card card)
    { }

    public void TweenOffScreen()
    {
        // Moves the anchored X position 1500 units right of where it is, over 0.25 seconds.
        offScreen = GetComponent<RectTransform>().DOAnchorPosX(1500, .25f).SetRelative();
        offScreen.Play();
    }
}
