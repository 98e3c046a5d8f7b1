/*
 * Plays a sound when a slider's value changes outside a drag, and once when a drag ends. Dragging
 * therefore gives one sound instead of one for every value step.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalmeTec
{
    /// <summary>
    /// Generic handler for tracking slider changes.
    /// </summary>
    [RequireComponent(typeof(Slider))]
    public class PlaySoundOnSliderRelease : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private SoundVariants Sound;

        [SerializeField]
        private AudioSourcePlayer AudioPlayer;

        private LazyInitComponent<Slider> _Slider;
        private Slider Slider => _Slider.Get(this);

        private bool DragInProgress;

        private void Awake()
        {
            // The listener fires on every value change, including changes set from script; it does
            // nothing while a drag is in progress.
            Slider.onValueChanged.AddListener((float _) => { PlaySoundIfNotDragging(); });
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            DragInProgress = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // This gives one sound per drag, even when the value ends where it started.
            PlaySound();
            DragInProgress = false;
        }

        private void PlaySound()
        {
            // The player is resolved on first use: the assigned one, else one already on this
            // object, else a newly added one. That player is then kept for later calls.
            if(AudioPlayer == null)
            {
                AudioPlayer = GetComponent<AudioSourcePlayer>();

                if(AudioPlayer == null)
                {
                    AudioPlayer = gameObject.AddComponent<AudioSourcePlayer>();
                }
            }

            AudioPlayer.Play(Sound);
        }

        private void PlaySoundIfNotDragging()
        {
            if(!DragInProgress)
            {
                PlaySound();
            }
        }
    }
}
