/*
 * Fades a shared background Graphic in while at least one requester wants it and out when none do.
 * Requesters are tracked by instance ID in a set. LateUpdate moves FadeT toward 1 or 0 at
 * FadeTVelocity using unscaled time and sets the graphic's alpha to FadeT times the faded-in
 * alpha. At FadeT zero the graphic's object is deactivated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CalmeTec
{
    /// <summary>
    /// Utility for reusing a shared background behind menus, since creating a CanvasGroup for each is too heavy handed.
    /// </summary>
    public class UIFaderController : MonoBehaviour
    {
        [SerializeField]
        private float _FadedInAlpha = 0.7f;

        [SerializeField]
        private Graphic _Fader;

        // animating
        private HashSet<int> CurrentShowRequesters;
        private float FadeTVelocity;
        public float FadeT { get; private set; }

        public void Awake()
        {
            if(_Fader != null)
            {
                _Fader.canvasRenderer.SetAlpha(0.0f);
                _Fader.gameObject.SetActive(false);
            }
            CurrentShowRequesters = new HashSet<int>();
        }

        public bool IsBeingShown => CurrentShowRequesters.Count > 0;

        public void RequestShowFader(float duration, Object requester)
        {
            // Because this is a set, repeated show calls from one requester count once and a
            // single hide removes it.
            CurrentShowRequesters.Add(requester.GetInstanceID());
            // A zero duration snaps immediately; otherwise the speed is 1/duration, so 0.5 seconds
            // gives 2 per second. The velocity is shared, so the latest call sets the speed in
            // both directions.
            if(Mathf.Approximately(duration, 0.0f))
            {
                FadeT = 1.0f;
                return;
            }
            FadeTVelocity = 1.0f / duration;
        }

        public void RequestHideFader(float duration, Object requester)
        {
            // A hide from an object that never asked to show is ignored.
            if(CurrentShowRequesters.Contains(requester.GetInstanceID()))
            {
                CurrentShowRequesters.Remove(requester.GetInstanceID());
                if(Mathf.Approximately(duration, 0.0f))
                {
                    FadeT = 0.0f;
                    return;
                }
                FadeTVelocity = 1.0f / duration;
            }
        }

        /// <summary>
        /// Drops every requester and snaps FadeT to zero.
        /// </summary>
        public void HideOverride()
        {
            CurrentShowRequesters.Clear();
            FadeT = 0.0f;
        }

        private void LateUpdate()
        {
            if(_Fader == null)
            {
                return;
            }

            float targetFadeT = (IsBeingShown) ? 1.0f : 0.0f;
            FadeT = Mathf.MoveTowards(FadeT, targetFadeT, FadeTVelocity * Time.unscaledDeltaTime);

            if(FadeT == 0.0f)
            {
                _Fader.gameObject.SetActive(false);
                return;
            }

            _Fader.gameObject.SetActive(true);
            // With FadeT 0.5 and the default 0.7, alpha is 0.35.
            _Fader.canvasRenderer.SetAlpha(FadeT * _FadedInAlpha);
        }
    }
}
