/*
 * Drives a bound object's active state from a timeline track. Each frame the object is active only
 * when some clip input has weight and the condition evaluates true. Its state before playback is
 * recorded at graph start, or on the first processed frame if no binding existed then. On graph
 * stop the post-playback choice is applied, and Revert restores that recorded state.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    /// <summary>
    /// Keeps Binding active while any clip of the track plays and Condition holds, and inactive
    /// otherwise. When the graph stops, PostPlaybackState decides the state it is left in.
    /// </summary>
    public class ConditionalActivationMixerBehaviour : PlayableBehaviour
    {
        public GameObject Binding;
        public BooleanCondition Condition;
        public ActivationTrack.PostPlaybackState PostPlaybackState;

        private bool InitialStateRecorded;
        private bool InitialActive;

        public override void OnGraphStart(Playable playable)
        {
            RecordInitialState();
        }

        public override void ProcessFrame(Playable playable, FrameData info, object playerData)
        {
            if (Binding == null)
            {
                return;
            }
            // Recording here as well covers a binding assigned after OnGraphStart; once recorded,
            // the first value is kept.
            RecordInitialState();

            bool anyClipPlaying = false;
            int inputCount = playable.GetInputCount();
            // A clip with weight above zero counts as playing, and one is enough, so the loop
            // stops at the first.
            for (int i = 0; i < inputCount; i++)
            {
                if (playable.GetInputWeight(i) > 0f)
                {
                    anyClipPlaying = true;
                    break;
                }
            }

            Binding.SetActive(anyClipPlaying && BooleanCondition.Evaluate(Condition));
        }

        public override void OnGraphStop(Playable playable)
        {
            if (Binding == null)
            {
                return;
            }

            switch (PostPlaybackState)
            {
                case ActivationTrack.PostPlaybackState.Active:
                    Binding.SetActive(true);
                    break;
                case ActivationTrack.PostPlaybackState.Inactive:
                    Binding.SetActive(false);
                    break;
                case ActivationTrack.PostPlaybackState.Revert:
                    // Without a recorded state, Revert leaves the binding as it is.
                    if (InitialStateRecorded)
                    {
                        Binding.SetActive(InitialActive);
                    }
                    break;
                case ActivationTrack.PostPlaybackState.LeaveAsIs:
                    break;
            }
            // Cleared so a replay records the binding's state at that later start.
            InitialStateRecorded = false;
        }

        /// <summary>
        /// Revert restores the state the binding had when the graph started playing.
        /// </summary>
        private void RecordInitialState()
        {
            if (!InitialStateRecorded && Binding != null)
            {
                InitialActive = Binding.activeSelf;
                InitialStateRecorded = true;
            }
        }
    }
}
