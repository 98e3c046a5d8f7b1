/*
 * Builds the mixer for a Timeline track of conditional activation clips, handing it the resolved
 * condition, the GameObject bound to this track and the state to leave that object in after
 * playback; each new clip starts labelled Active.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    // A track whose clips will enable or disable gameobjects when they are played, based on its activation condition
    [TrackColor(0, 0.7f, 0)]
    [TrackClipType(typeof(ConditionalActivationAsset))]
    [TrackBindingType(typeof(GameObject))]
    public class ConditionalActivationTrack : TrackAsset
    {
        [SerializeField]
        private ActivationTrack.PostPlaybackState PostPlaybackState = ActivationTrack.PostPlaybackState.Revert;

        [SerializeField]
        private ExposedReference<BooleanCondition> _Condition;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var playable = ScriptPlayable<ConditionalActivationMixerBehaviour>.Create(graph, inputCount);
            var behaviour = playable.GetBehaviour();
            // The exposed reference is resolved through the graph's resolver, so the condition
            // comes from the scene rather than from the asset.
            behaviour.Condition = _Condition.Resolve(graph.GetResolver());
            // The graph's owner must carry a PlayableDirector, because that director holds this
            // track's binding.
            var director = go.GetComponent<PlayableDirector>();
            behaviour.Binding = director.GetGenericBinding(this) as GameObject;
            behaviour.PostPlaybackState = this.PostPlaybackState;

            return playable;
        }

        protected override void OnCreateClip(TimelineClip clip)
        {
            clip.displayName = "Active";
        }
    }
}
