/*
 * Red Timeline track of TimeSkipAsset clips; its mixer gets one input per clip and is initialised
 * with this track, so the marker table exists before the first frame.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    [TrackColor(1f, 0.0f, 0.0f)]
    [TrackClipType(typeof(TimeSkipAsset))]
    public class TimeSkipTrack : TrackAsset
    {
        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var playable = ScriptPlayable<TimeSkipMixerBehaviour>.Create(graph, inputCount);
            var behaviour = playable.GetBehaviour();
            behaviour.Init(this);

            return playable;
        }
    }
}
