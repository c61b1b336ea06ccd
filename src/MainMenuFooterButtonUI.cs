/*
 * Animates a footer button between its normal and selected look. Selecting stretches the button
 * vertically and widens its layout slot by buttonSelectedSize, while the icon is counter-scaled so
 * it keeps its shape; deselecting tweens back. Each direction kills the shared sequence, snaps to
 * the opposite end state, then joins three tweens into that sequence and plays it. MakeGold and
 * MakeUnGold swap the background material and highlight sprite, and the selected flag decides
 * whether the highlight stays visible afterwards.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

public class MainMenuFooterButtonUI : MonoBehaviour {
    public float buttonSelectedSize = 1.2f;
    public float buttonTweenDuration = .15f;
    public Ease buttonTweenEase = Ease.InOutBounce;

    private Sequence unpopTweenSequence;

    public Image selectionHighlight;

    public Image icon;

    /// <summary>
    /// Base layout width, read once in Awake. Both selection methods compute from it, so repeated
    /// selects or deselects never compound the widening.
    /// </summary>
    private float initialPreferredWidth;

    private Image bgImage;
    public Material grayscaleMat;
    /// <summary>
    /// Remembered so MakeUnGold can put the highlight back to the visibility that matches the
    /// selection state.
    /// </summary>
    private bool selected = false;

    void Awake() {
        bgImage = GetComponent<Image>();
        LayoutElement le = GetComponent<LayoutElement>();
        initialPreferredWidth = le.preferredWidth;
    }

    public void ActivateSelectionVisuals() {
        selectionHighlight.gameObject.SetActive(true);
        LayoutElement le = GetComponent<LayoutElement>();

        if (unpopTweenSequence != null) {
            unpopTweenSequence.Kill();
        } else {
            unpopTweenSequence = DOTween.Sequence();
        }

        // Snap to the unselected end state first, so the tween always starts from scale 1 and base
        // width even if a previous animation was cut off midway.
        transform.localScale = new Vector3(transform.localScale.x, 1.0f, transform.localScale.z);
        le.preferredWidth = initialPreferredWidth;

        Tweener bgScale = transform.DOScaleY(buttonSelectedSize, buttonTweenDuration).SetEase(buttonTweenEase);
        // The icon tweens to the inverse scale, e.g. 1 / 1.2 ≈ 0.83, so under a parent scaled to
        // 1.2 its net vertical scale stays about 1.
        Tweener iconScale = icon.transform.DOScaleY(1.0f / buttonSelectedSize, buttonTweenDuration).SetEase(buttonTweenEase);
        // The width target is the base width times the factor, e.g. 100 becomes 120 with the
        // default 1.2.
        Tweener sizeChange = le.DOPreferredSize(new Vector2(le.preferredWidth * buttonSelectedSize, le.preferredHeight), buttonTweenDuration).SetEase(buttonTweenEase);

        selectionHighlight.sprite = SpriteManager.instance.selectionFooterButton;

        unpopTweenSequence.Join(bgScale);
        unpopTweenSequence.Join(iconScale);
        unpopTweenSequence.Join(sizeChange);
        unpopTweenSequence.Play();

        selected = true;
    }

    public void DeactivateSelectionVisuals() {
        selectionHighlight.gameObject.SetActive(false);

        LayoutElement le = GetComponent<LayoutElement>();

        if (unpopTweenSequence != null) {
            unpopTweenSequence.Kill();
        } else {
            unpopTweenSequence = DOTween.Sequence();
        }

        // Snap to the selected end state so the shrink always starts from full size.
        transform.localScale = new Vector3(transform.localScale.x, buttonSelectedSize, transform.localScale.z);
        le.preferredWidth = initialPreferredWidth * buttonSelectedSize;

        Tweener bgScale = transform.DOScaleY(1.0f, buttonTweenDuration).SetEase(buttonTweenEase);
        Tweener iconScale = icon.transform.DOScaleY(1.0f, buttonTweenDuration).SetEase(buttonTweenEase);
        // Dividing the just-set widened width by the factor lands back on initialPreferredWidth.
        Tweener sizeChange = le.DOPreferredSize(new Vector2(le.preferredWidth / buttonSelectedSize, le.preferredHeight), buttonTweenDuration).SetEase(buttonTweenEase);

        unpopTweenSequence.Join(bgScale);
        unpopTweenSequence.Join(iconScale);
        unpopTweenSequence.Join(sizeChange);
        unpopTweenSequence.Play();

        selected = false;
    }

    public void MakeGold() {
        bgImage.material = grayscaleMat;
        selectionHighlight.gameObject.SetActive(true);

        selectionHighlight.sprite = SpriteManager.instance.goldFooterButton;
    }

    public void MakeUnGold() {
        // The highlight comes back only when the button is selected, showing the normal selection
        // sprite.
        bgImage.material = null;
        selectionHighlight.sprite = SpriteManager.instance.selectionFooterButton;
        selectionHighlight.gameObject.SetActive(selected);
    }
}
