// Stand-in for Unity's UnityEngine.Timeline (TimelineAsset, tracks, clips, markers and signals, ActivationTrack, attributes): data the PlayableDirector stand-in plays.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = ~0 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        /// <summary>
        /// The colour is dropped here; Unity's attribute keeps it as its color field.
        /// </summary>
        public TrackColorAttribute(float r, float g, float b) { }
    }

    public class TimelineClip
    {
        public const double kDefaultClipDurationInSeconds = 5d;
        public Object asset { get; set; }
        public string displayName { get; set; }
        public double start { get; set; }
        public double duration { get; set; } = kDefaultClipDurationInSeconds;
        public double end => start + duration;
        public TrackAsset parentTrack { get; internal set; }
    }

    // Stub-only: the builder fills `tracks` (as the timeline editor would); duration is the end of the last clip.
    public class TimelineAsset : PlayableAsset
    {
        public readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public T CreateTrack<T>(string name = null) where T : TrackAsset
        {
            var track = CreateInstance<T>();
            track.name = name ?? typeof(T).Name;
            tracks.Add(track);
            return track;
        }

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (var t in tracks) if (t != null) end = Math.Max(end, t.duration);
                return end;
            }
        }

        /// <summary>
        /// Returns an empty playable without track mixers; Unity's TimelineAsset builds the
        /// timeline's playable from its tracks and clips.
        /// </summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }

    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> clips = new List<TimelineClip>();
        readonly List<IMarker> markers = new List<IMarker>();

        public IEnumerable<TimelineClip> GetClips() => clips;
        public IEnumerable<IMarker> GetMarkers() => markers;

        public T CreateMarker<T>(double time) where T : ScriptableObject, IMarker
        {
            var marker = CreateInstance<T>();
            marker.time = time;
            markers.Add(marker);
            return marker;
        }

        public override double duration
        {
            get
            {
                double end = 0d;
                foreach (var c in clips) end = Math.Max(end, c.end);
                return end;
            }
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => Playable.Create(graph, inputCount);

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go) => Playable.Null;

        protected virtual void OnCreateClip(TimelineClip clip) { }

        // Stub-only: adds a clip the builder made (start/duration set), then OnCreateClip as the editor would.
        public TimelineClip AddClip(TimelineClip clip)
        {
            clip.parentTrack = this;
            clips.Add(clip);
            OnCreateClip(clip);
            return clip;
        }
    }

    public class ActivationPlayableAsset : PlayableAsset, ITimelineClipAsset
    {
        public ClipCaps clipCaps => ClipCaps.None;
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => Playable.Create(graph);
    }

    // The bound GameObject is active while any clip spans the time; at the end of playback postPlaybackState applies.
    [TrackClipType(typeof(ActivationPlayableAsset))]
    [TrackBindingType(typeof(GameObject))]
    public class ActivationTrack : TrackAsset
    {
        public enum PostPlaybackState { Active, Inactive, Revert, LeaveAsIs }

        public PostPlaybackState postPlaybackState { get; set; } = PostPlaybackState.LeaveAsIs;

        public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
        {
            var mixer = ScriptPlayable<ActivationMixer>.Create(graph, inputCount);
            mixer.GetBehaviour().post = postPlaybackState;
            return mixer;
        }

        sealed class ActivationMixer : PlayableBehaviour
        {
            public PostPlaybackState post;
            GameObject bound;
            bool wasActive;

            public override void ProcessFrame(Playable playable, FrameData info, object playerData)
            {
                var go = playerData as GameObject;
                if (go == null) return;
                if (bound == null) { bound = go; wasActive = go.activeSelf; }
                bool on = false;
                for (int i = 0; i < playable.GetInputCount(); i++) on |= playable.GetInputWeight(i) > 0f;
                if (go.activeSelf != on) go.SetActive(on);
            }

            public override void OnGraphStop(Playable playable)
            {
                if (bound == null) return;
                if (post == PostPlaybackState.Active) bound.SetActive(true);
                else if (post == PostPlaybackState.Inactive) bound.SetActive(false);
                else if (post == PostPlaybackState.Revert) bound.SetActive(wasActive);
            }
        }
    }

    public interface IMarker
    {
        double time { get; set; }
    }

    public abstract class Marker : ScriptableObject, IMarker
    {
        public double time { get; set; }
    }

    public class SignalAsset : ScriptableObject { }

    public class SignalEmitter : Marker, INotification
    {
        public SignalAsset asset { get; set; }
        public PropertyName id => default;
    }

    // The bound receiver of a SignalTrack: each emitter passed runs the reaction kept for its signal.
    [TrackBindingType(typeof(SignalReceiver))]
    public class SignalTrack : TrackAsset { }

    public class SignalReceiver : MonoBehaviour, INotificationReceiver
    {
        readonly Dictionary<SignalAsset, UnityEvent> reactions = new Dictionary<SignalAsset, UnityEvent>();

        public void AddReaction(SignalAsset asset, UnityEvent reaction) => reactions[asset] = reaction;

        public void OnNotify(Playable origin, INotification notification, object context)
        {
            if (notification is SignalEmitter e && e.asset != null && reactions.TryGetValue(e.asset, out var reaction)) reaction.Invoke();
        }
    }
}
