/*
 * Describes one clip of a time-skip track: either a named marker, or an action that, while its
 * condition holds, moves playback to a marker, to a fixed time, or back to the clip's own start.
 * Settings live on the asset and are copied into a fresh TimeSkipBehaviour each time a playable is
 * made.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using NaughtyAttributes;

namespace CalmeTec.Timeline
{
    public class TimeSkipAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps
        {
            get { return ClipCaps.Looping | ClipCaps.ClipIn | ClipCaps.SpeedMultiplier; }
        }

        public enum TimeSkipActionType
        {
            Marker,
            SkipToMarker,
            SkipToTime,
            HoldTimeWhile
        }

        [SerializeField]
        private TimeSkipActionType _Action;
        public TimeSkipActionType Action
        {
            get { return _Action; }
        }

        private bool IsSkipToMarkerOrMarker()
        {
            return Action == TimeSkipActionType.SkipToMarker || Action == TimeSkipActionType.Marker;
        }

        private bool IsSkipToTime()
        {
            return Action == TimeSkipActionType.SkipToTime;
        }

        private bool IsAction()
        {
            return Action != TimeSkipActionType.Marker;
        }

        /// <summary>
        /// ShowIf names its predicate methods by string, so the inspector shows each field only for
        /// the actions that read it; renaming those methods breaks this.
        /// </summary>
        [SerializeField, ShowIf("IsSkipToMarkerOrMarker")]
        private string _MarkerName;
        public string MarkerName {
            get {
                if (Action == TimeSkipActionType.HoldTimeWhile)
                {
                    // The instance ID makes the name unique per clip, so the mixer registers each
                    // HoldTimeWhile clip as its own marker and jumps back to that clip's start.
                    return "__HoldTime" + this.GetInstanceID();
                }
                else
                {
                    return _MarkerName;
                }
            }
        }

        [SerializeField, ShowIf("IsSkipToTime")]
        private double _SkipToTime;
        public double SkipToTime
        {
            get { return _SkipToTime; }
        }

        [SerializeField, ShowIf("IsAction")]
        private ExposedReference<BooleanCondition> Condition;

        // Factory method that generates a playable based on this asset
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
        {
            // Zero inputs: the behaviour only carries data for the mixer to read.
            var playable = ScriptPlayable<TimeSkipBehaviour>.Create(graph, new TimeSkipBehaviour(), 0);
            playable.GetBehaviour().Condition = Condition.Resolve(graph.GetResolver());
            playable.GetBehaviour().Action = this.Action;
            playable.GetBehaviour().MarkerName = this.MarkerName;
            playable.GetBehaviour().SkipToTime = this.SkipToTime;

            return playable;
        }
    }
}
