using System;
using System.Collections;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// One player's battle camera. It slides along the length of the field: the player scrolls it
    /// (arrow keys, or the edge zones while dragging a card), scripted moves take it to the
    /// castles, towers or centre, it follows a freshly played card to its drop point, and it
    /// shakes on big explosions. Positions along the field are measured in world units from the
    /// centre line toward this player's enemy, so the same numbers serve both ends.
    /// </summary>
    public class SiegeCameraControl : MonoBehaviour
    {
        /// <summary>
        /// The active camera of each player, indexed by player id; empty slots are null.
        /// </summary>
        public static SiegeCameraControl[] siegeCameras = new SiegeCameraControl[2];

        public Camera theCamera;
        public GameplayUI gameplayUI;
        public int playerIndex;

        public float minFocus = -45f;
        public float maxFocus = 45f;
        public float startFocus = -30f;
        public float castleFocus = 55f;
        public float towerFocus = 28f;
        public float scrollSpeed = 40f;
        public float chaseDuration = 0.35f;
        public float chaseMargin = 12f;

        private bool initialized;
        private float focus;
        private Vector3 pivot;
        private bool scrollingEnabled = true;
        private Coroutine moveCoroutine;

        private Vector3 shakeOffset;
        private float shakeTimeRemaining;
        private float shakeDuration;
        private float shakeSpeed;
        private float shakeMagnitude;
        private Vector3 shakeTarget;
        private float shakeStepTime;

        private Vector3 Forward
        {
            get { return playerIndex == 0 ? Vector3.forward : Vector3.back; }
        }

        private void Awake()
        {
            Initialize();
            siegeCameras[playerIndex] = this;
        }

        /// <summary>
        /// The rig's scene position is taken as this player's starting view.
        /// </summary>
        private void Initialize()
        {
            if (initialized)
            {
                return;
            }
            initialized = true;

            if (theCamera == null)
            {
                theCamera = GetComponent<Camera>();
            }

            focus = startFocus;
            pivot = transform.position - Forward * focus;
        }

        private void OnDestroy()
        {
            if (siegeCameras[playerIndex] == this)
            {
                siegeCameras[playerIndex] = null;
            }
        }

        /// <summary>
        /// Makes this the camera of the given player: a change of side mirrors the rig to the other
        /// end of the field and turns it around. Only an active camera takes the player's slot.
        /// </summary>
        public void AssignPlayerIndex(int newPlayerIndex)
        {
            Initialize();
            if (siegeCameras[playerIndex] == this)
            {
                siegeCameras[playerIndex] = null;
            }

            if (newPlayerIndex != playerIndex)
            {
                pivot = new Vector3(-pivot.x, pivot.y, -pivot.z);
                transform.rotation = Quaternion.Euler(0f, 180f, 0f) * transform.rotation;
                playerIndex = newPlayerIndex;
            }

            if (gameObject.activeInHierarchy)
            {
                siegeCameras[playerIndex] = this;
            }
            StopMove();
            SetFocus(startFocus);
        }

        public void RegisterGameplayUI(GameplayUI gameplayUI)
        {
            this.gameplayUI = gameplayUI;
        }

        public void SetScrollingState(bool scrollingEnabled)
        {
            this.scrollingEnabled = scrollingEnabled;
        }

        public void ScrollUp()
        {
            Scroll(1f);
        }

        public void ScrollDown()
        {
            Scroll(-1f);
        }

        private void Scroll(float direction)
        {
            if (!scrollingEnabled || moveCoroutine != null)
            {
                return;
            }

            SetFocus(focus + direction * scrollSpeed * Time.unscaledDeltaTime);
            // The first tutorial match waits for the player to look back at their own base.
            if (focus <= Mathf.Clamp(-castleFocus, minFocus, maxFocus) && TutorialUI.instance != null)
            {
                TutorialUI.instance.TriggerTutorialEvent(Tutorial.TutorialFirstMatch, TutorialUI.TutorialAction.ScrollToBase);
            }
        }

        public void MoveToCenter(float duration, Action onComplete)
        {
            MoveTo(0f, duration, onComplete);
        }

        public void MoveToPlayerCastle(float duration, Action onComplete)
        {
            MoveTo(-castleFocus, duration, onComplete);
        }

        public void MoveToPlayerTowers(float duration, Action onComplete)
        {
            MoveTo(-towerFocus, duration, onComplete);
        }

        public void MoveToOpponentCastle(float duration, Action onComplete)
        {
            MoveTo(castleFocus, duration, onComplete);
        }

        public void MoveToOpponentTowers(float duration, Action onComplete)
        {
            MoveTo(towerFocus, duration, onComplete);
        }

        /// <summary>
        /// Brings a drop point into view before the callback shows the card's effect there. A
        /// point already in view, or a camera the player may not scroll, calls back at once.
        /// </summary>
        public void SetChaseObjectPosition(Vector3 position, int cardId, CardRule rule, Action<Vector3, int, CardRule> onArrived)
        {
            float pointFocus = Vector3.Dot(position, Forward);
            float distance = pointFocus - focus;
            if (!scrollingEnabled || Mathf.Abs(distance) <= chaseMargin)
            {
                if (onArrived != null)
                {
                    onArrived(position, cardId, rule);
                }
                return;
            }

            float target = pointFocus - Mathf.Sign(distance) * chaseMargin;
            MoveTo(target, chaseDuration, () =>
            {
                if (onArrived != null)
                {
                    onArrived(position, cardId, rule);
                }
            });
        }

        private void MoveTo(float targetFocus, float duration, Action onComplete)
        {
            StopMove();
            moveCoroutine = StartCoroutine(MoveFocus(Mathf.Clamp(targetFocus, minFocus, maxFocus), duration, onComplete));
        }

        private void StopMove()
        {
            if (moveCoroutine != null)
            {
                StopCoroutine(moveCoroutine);
                moveCoroutine = null;
            }
        }

        private IEnumerator MoveFocus(float targetFocus, float duration, Action onComplete)
        {
            float startValue = focus;
            float progress = 0f;
            while (progress < duration)
            {
                progress += Time.unscaledDeltaTime;
                float t = Mathf.Clamp01(progress / duration);
                // Smoothstep eases the move in and out.
                SetFocus(Mathf.Lerp(startValue, targetFocus, t * t * (3f - 2f * t)));
                yield return null;
            }

            SetFocus(targetFocus);
            moveCoroutine = null;
            if (onComplete != null)
            {
                onComplete();
            }
        }

        private void SetFocus(float newFocus)
        {
            focus = Mathf.Clamp(newFocus, minFocus, maxFocus);
            transform.position = pivot + Forward * focus + shakeOffset;
        }

        /// <summary>
        /// Shakes every battle camera; a stronger shake replaces a weaker one still running.
        /// </summary>
        public static void ShakeCameras(float duration, float speed, float magnitude)
        {
            for (int i = 0; i < siegeCameras.Length; i++)
            {
                if (siegeCameras[i] != null)
                {
                    siegeCameras[i].Shake(duration, speed, magnitude);
                }
            }
        }

        private void Shake(float duration, float speed, float magnitude)
        {
            float currentMagnitude = shakeTimeRemaining > 0f ? shakeMagnitude * shakeTimeRemaining / shakeDuration : 0f;
            if (magnitude < currentMagnitude)
            {
                return;
            }

            shakeDuration = Mathf.Max(duration, 0.01f);
            shakeTimeRemaining = shakeDuration;
            shakeSpeed = Mathf.Max(speed, 0.01f);
            shakeMagnitude = magnitude;
            shakeStepTime = 0f;
        }

        private void Update()
        {
            if (scrollingEnabled && moveCoroutine == null)
            {
                if (Input.GetKey(KeyCode.UpArrow))
                {
                    ScrollUp();
                }
                else if (Input.GetKey(KeyCode.DownArrow))
                {
                    ScrollDown();
                }
            }
        }

        private void LateUpdate()
        {
            if (shakeTimeRemaining <= 0f && shakeOffset == Vector3.zero)
            {
                return;
            }

            if (shakeTimeRemaining > 0f)
            {
                shakeTimeRemaining -= Time.deltaTime;
                shakeStepTime -= Time.deltaTime;
                if (shakeStepTime <= 0f)
                {
                    // A new random offset is picked speed times a second and eased toward,
                    // shrinking as the shake runs out.
                    shakeStepTime = 1f / shakeSpeed;
                    float strength = shakeMagnitude * Mathf.Clamp01(shakeTimeRemaining / shakeDuration);
                    shakeTarget = UnityEngine.Random.insideUnitSphere * strength;
                }
                shakeOffset = Vector3.Lerp(shakeOffset, shakeTarget, Mathf.Clamp01(Time.deltaTime * shakeSpeed * 2f));
            }
            else
            {
                shakeOffset = Vector3.zero;
            }

            transform.position = pivot + Forward * focus + shakeOffset;
        }
    }
}
