/*
 * Slides a full-screen RectTransform on or off screen by offsetting both anchors along Direction
 * by an eased fraction, and asks an optional UIFaderController to show or hide the background
 * alongside it. SetEasedIn and SetEasedOut snap at once and stop running coroutines. AnimateEaseIn
 * and AnimateEaseOut start a coroutine that eases over the given duration; it is skipped when
 * already at the target or when another transition is running. EasedOutT holds the last applied
 * fraction.
 */
using System.Collections;
using UnityEngine;

namespace CalmeTec
{
    /// <summary>
    /// Standard easing to push UI menu off/on screen.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public class UIFullscreenEaser : MonoBehaviour
    {
        [SerializeField]
        public Vector2Int Direction = Vector2Int.up;

        [SerializeField]
        public EasingFunction.Ease EaseIn = EasingFunction.Ease.EaseInOutSine;

        [SerializeField]
        public EasingFunction.Ease EaseOut = EasingFunction.Ease.EaseInOutSine;

        [SerializeField]
        public UIFaderController BackgroundFader;

        // 0 => onscreen, 1 => offscreen
        private float EasedOutT = -1.0f;

        public bool TransitionInProgress
        {
            get;
            private set;
        }

        private LazyInitComponent<RectTransform> _Transform;
        private RectTransform Transform => _Transform.Get(this);

        public void SetEasedOut()
        {
            StopAllCoroutines();
            TransitionInProgress = false;
            SetEasedOutT(1);

            if(BackgroundFader != null)
            {
                // A duration of zero makes the fader hide at once.
                BackgroundFader.RequestHideFader(0, this);
            }
        }

        public void SetEasedIn()
        {
            StopAllCoroutines();
            TransitionInProgress = false;
            SetEasedOutT(0);

            if(BackgroundFader != null)
            {
                BackgroundFader.RequestShowFader(0, this);
            }
        }

        public void AnimateEaseIn(float durationSeconds)
        {
            // EasedOutT starts at -1, so the first animate call in either direction always runs.
            if(EasedOutT == 0)
            {
                return;
            }

            StartCoroutine(AnimateEaseInternal(durationSeconds, true, EaseIn));

            if(BackgroundFader != null)
            {
                BackgroundFader.RequestShowFader(durationSeconds, this);
            }
        }

        public void AnimateEaseOut(float durationSeconds)
        {
            if(EasedOutT == 1)
            {
                return;
            }

            StartCoroutine(AnimateEaseInternal(durationSeconds, false, EaseOut));

            if(BackgroundFader != null)
            {
                BackgroundFader.RequestHideFader(durationSeconds, this);
            }
        }

        private IEnumerator AnimateEaseInternal(float durationSeconds, bool easeIn, EasingFunction.Ease ease)
        {
            // An animation started while another is running ends at once, and the running one
            // continues to its own target.
            if(TransitionInProgress)
            {
                yield break;
            }
            TransitionInProgress = true;

            float startTime = Time.unscaledTime;

            float targetT = easeIn ? 0 : 1;
            EasingFunction.Function easeFunc = EasingFunction.GetEasingFunction(ease);

            // Unscaled time lets the menu animate while the game is paused.
            while(Time.unscaledTime < startTime + durationSeconds)
            {
                // pass along unscaled (could be scaled...maybe we want to lock to normalized time)
                float t = (Time.unscaledTime - startTime) / durationSeconds;
                // Eases from the opposite end toward targetT: easing in goes from 1 to 0, easing
                // out from 0 to 1.
                float easedT = easeFunc(1.0f - targetT, targetT, t);
                SetEasedOutT(easedT);

                yield return null;
            }

            // The loop stops before t reaches 1, so this final set places the transform exactly at
            // the target.
            SetEasedOutT(targetT);
            TransitionInProgress = false;
        }

        private void OnDisable()
        {
            // Deactivation stops the running transition's coroutine, so it is no longer in progress.
            TransitionInProgress = false;
        }

        private void SetEasedOutT(float easeOutT)
        {
            // Without a RectTransform nothing changes, including EasedOutT.
            if(Transform == null)
            {
                return;
            }
            EasedOutT = easeOutT;
            // With Direction up (0,1), t 0 gives anchors (0,0)-(1,1), filling the parent; t 1
            // gives (0,1)-(1,2), one parent height above.
            Transform.anchorMin = new Vector2(0 + (easeOutT * Direction.x), 0 + (easeOutT * Direction.y));
            Transform.anchorMax = new Vector2(1 + (easeOutT * Direction.x), 1 + (easeOutT * Direction.y));
        }
    }
}
