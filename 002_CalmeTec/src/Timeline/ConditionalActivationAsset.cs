using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace CalmeTec.Timeline
{
    /// <summary>
    /// A clip of a ConditionalActivationTrack. It holds no data: while it plays, the track's mixer
    /// activates the bound object if the track's condition holds.
    /// </summary>
    public class ConditionalActivationAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps
        {
            get { return ClipCaps.None; }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            return Playable.Create(graph);
        }
    }
}
