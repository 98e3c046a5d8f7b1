// Stand-in for Unity's UnityEngine.Playables (PlayableDirector, playables, graphs, exposed references, notifications): a small graph the director evaluates each frame.
using System;
using System.Collections.Generic;
using UnityEngine.Timeline;

namespace UnityEngine
{
    public struct PropertyName : IEquatable<PropertyName>
    {
        readonly string id;
        public PropertyName(string name) { id = name; }
        public static implicit operator PropertyName(string name) => new PropertyName(name);
        public bool Equals(PropertyName other) => (id ?? "") == (other.id ?? "");
        public override bool Equals(object other) => other is PropertyName p && Equals(p);
        public override int GetHashCode() => (id ?? "").GetHashCode();
        public override string ToString() => id ?? "";
    }

    public interface IExposedPropertyTable
    {
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void SetReferenceValue(PropertyName id, Object value);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                Object value = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return value as T;
            }
            return defaultValue as T;
        }
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() => MemberwiseClone();
    }

    /// <summary>
    /// Carries nothing here. Unity's FrameData gives each ProcessFrame call the frame's delta time,
    /// weight and evaluation type.
    /// </summary>
    public struct FrameData { }

    internal sealed class GraphData
    {
        public IExposedPropertyTable resolver;
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
    }

    internal sealed class PlayableNode
    {
        public GraphData graph;
        public IPlayableBehaviour behaviour;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public double time, duration = double.PositiveInfinity;
    }

    public struct PlayableHandle
    {
        internal PlayableNode node;
    }

    public interface INotification
    {
        PropertyName id { get; }
    }

    public interface INotificationReceiver
    {
        void OnNotify(Playable origin, INotification notification, object context);
    }

    public interface IPlayable
    {
        PlayableHandle GetHandle();
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        public static PlayableGraph Create(string name = null) => new PlayableGraph { data = new GraphData() };
        public IExposedPropertyTable GetResolver() => data?.resolver;
        public void SetResolver(IExposedPropertyTable resolver) { if (data != null) data.resolver = resolver; }
        /// <summary>
        /// Only empties the node list. The graph's data stays in place, so later Create calls still
        /// add nodes, and playables made earlier still reach their nodes. Unity instead invalidates
        /// the graph and all its playables.
        /// </summary>
        public void Destroy() { data?.nodes.Clear(); }

        internal PlayableNode Add(IPlayableBehaviour behaviour, int inputCount)
        {
            if (data == null) throw new InvalidOperationException("The PlayableGraph is not valid.");
            var node = new PlayableNode { graph = data, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) { node.inputs.Add(null); node.weights.Add(0f); }
            data.nodes.Add(node);
            return node;
        }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }

        public static Playable Null => default;
        public static Playable Create(PlayableGraph graph, int inputCount = 0) => new Playable(graph.Add(null, inputCount));
        public PlayableHandle GetHandle() => new PlayableHandle { node = node };
        public bool IsNull() => node == null;
        public bool Equals(Playable other) => node == other.node;
    }

    public struct ScriptPlayable<T> : IPlayable where T : class, IPlayableBehaviour, new()
    {
        internal PlayableNode node;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => new ScriptPlayable<T> { node = graph.Add(new T(), inputCount) };

        // As Unity: the template is cloned when it can be, so each playable has its own behaviour.
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            T behaviour = template == null ? new T() : template is ICloneable c ? (T)c.Clone() : template;
            return new ScriptPlayable<T> { node = graph.Add(behaviour, inputCount) };
        }

        public T GetBehaviour() => node?.behaviour as T;
        public PlayableHandle GetHandle() => new PlayableHandle { node = node };

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.node != null && !(playable.node.behaviour is T))
                throw new InvalidCastException("Incompatible handle: the playable's behaviour is not a " + typeof(T).Name + ".");
            return new ScriptPlayable<T> { node = playable.node };
        }
    }

    public static class PlayableExtensions
    {
        static PlayableNode N<U>(U p) where U : struct, IPlayable
        {
            var n = p.GetHandle().node;
            if (n == null) throw new InvalidOperationException("The Playable is null.");
            return n;
        }

        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable => new PlayableGraph { data = N(playable).graph };
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable => N(playable).inputs.Count;
        public static Playable GetInput<U>(this U playable, int inputIndex) where U : struct, IPlayable => new Playable(N(playable).inputs[inputIndex]);
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable => N(playable).weights[inputIndex];
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable => N(playable).weights[inputIndex] = weight;
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable => N(playable).time = value;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => N(playable).duration = value;

        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var n = N(playable);
            while (n.inputs.Count < value) { n.inputs.Add(null); n.weights.Add(0f); }
            if (n.inputs.Count > value) { n.inputs.RemoveRange(value, n.inputs.Count - value); n.weights.RemoveRange(value, n.weights.Count - value); }
        }

        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight = 0f)
            where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable);
            if (inputIndex >= n.inputs.Count) playable.SetInputCount(inputIndex + 1);
            // sourceOutputIndex is ignored, because playables here have no output ports. In Unity
            // it picks which output of the source feeds this input. An input that is already
            // connected is simply overwritten.
            n.inputs[inputIndex] = sourcePlayable.GetHandle().node;
            n.weights[inputIndex] = weight;
        }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration => double.PositiveInfinity;
    }

    // Plays a TimelineAsset: at Play it builds, per track, the track's mixer with one input per clip; each Update it advances
    // time by Time.deltaTime, weights each input 1 or 0 by whether its clip spans the time, and runs the behaviours.
    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        sealed class TrackRun { public TrackAsset track; public Playable mixer; public TimelineClip[] clips; }

        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        readonly Dictionary<PropertyName, Object> references = new Dictionary<PropertyName, Object>();
        PlayableGraph graph;
        List<TrackRun> runs;
        Playable root;
        bool built;

        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public double duration => playableAsset != null ? playableAsset.duration : 0d;
        public PlayState state { get; private set; } = PlayState.Paused;
        // Unity's inspector default is on; here the builder turns it on where the scene had it.
        public bool playOnAwake { get; set; }

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var v) ? v : null;
        public void SetGenericBinding(Object key, Object value) { if (key != null) bindings[key] = value; }

        public Object GetReferenceValue(PropertyName id, out bool idValid)
        {
            idValid = references.TryGetValue(id, out var v);
            return v;
        }

        public void SetReferenceValue(PropertyName id, Object value) => references[id] = value;

        public void Play()
        {
            if (playableAsset == null) return;
            if (built) return;
            Build();
            state = PlayState.Playing;
            foreach (var n in graph.data.nodes)
            {
                n.behaviour?.OnGraphStart(new Playable(n));
            }
        }

        void Build()
        {
            graph = PlayableGraph.Create(name);
            graph.SetResolver(this);
            runs = new List<TrackRun>();
            root = Playable.Null;
            if (playableAsset is TimelineAsset timeline)
            {
                foreach (var track in timeline.tracks)
                {
                    if (track == null) continue;
                    var clips = new List<TimelineClip>(track.GetClips()).ToArray();
                    Playable mixer = track.CreateTrackMixer(graph, gameObject, clips.Length);
                    if (mixer.IsNull()) mixer = Playable.Create(graph, clips.Length);
                    for (int i = 0; i < clips.Length; i++)
                    {
                        var asset = clips[i].asset as PlayableAsset;
                        Playable input = asset != null ? asset.CreatePlayable(graph, gameObject) : Playable.Create(graph);
                        if (input.IsNull()) input = Playable.Create(graph);
                        input.SetDuration(clips[i].duration);
                        mixer.ConnectInput(i, input, 0, 0f);
                    }
                    runs.Add(new TrackRun { track = track, mixer = mixer, clips = clips });
                }
            }
            else
            {
                root = playableAsset.CreatePlayable(graph, gameObject);
            }
            built = true;
        }

        public void Stop()
        {
            EndGraph();
            time = 0d;
        }

        void EndGraph()
        {
            if (!built) return;
            foreach (var n in graph.data.nodes) n.behaviour?.OnGraphStop(new Playable(n));
            graph.Destroy();
            built = false;
            runs = null;
            state = PlayState.Paused;
        }

        // Runs the graph at the current time without advancing it.
        public void Evaluate()
        {
            if (!built) return;
            double now = time, end = duration;
            if (root.node != null)
            {
                root.SetTime(now);
                root.node.behaviour?.ProcessFrame(root, default, null);
            }
            foreach (var r in runs)
            {
                if (!built) return;
                object binding = GetGenericBinding(r.track);
                r.mixer.SetTime(now);
                for (int i = 0; i < r.clips.Length; i++)
                {
                    var c = r.clips[i];
                    bool on = now >= c.start && (now < c.end || (now >= end && c.end >= end));
                    Playable input = r.mixer.GetInput(i);
                    // Weights are only ever 1 or 0, so overlapping clips and ease-in or ease-out
                    // are not blended. Unity's timeline mixer gives such clips gradual weights
                    // instead.
                    r.mixer.SetInputWeight(i, on ? 1f : 0f);
                    input.SetTime(now - c.start);
                    if (!on) continue;
                    input.node.behaviour?.ProcessFrame(input, default, binding);
                }
                r.mixer.node.behaviour?.ProcessFrame(r.mixer, default, binding);
            }
        }

        void Update()
        {
            if (!built || state != PlayState.Playing) return;
            double from = time;
            time += Time.deltaTime;
            double end = duration;
            bool atEnd = time >= end;
            if (atEnd) time = end;
            Evaluate();
            Notify(from, time);
            if (!atEnd || time < end || !built) return;
            EndGraph();
        }

        // Markers the play head passed this frame (from, now] are sent to the receivers on the track's bound object.
        void Notify(double from, double now)
        {
            if (!built) return;
            foreach (var r in runs)
            {
                var bound = GetGenericBinding(r.track);
                var go = bound is Component c ? c.gameObject : bound as GameObject;
                if (go == null) continue;
                foreach (var marker in r.track.GetMarkers())
                {
                    if (!(marker is INotification n) || marker.time <= from || marker.time > now) continue;
                    foreach (var receiver in go.GetComponents<INotificationReceiver>()) receiver.OnNotify(r.mixer, n, null);
                }
            }
        }

        void OnEnable()
        {
            if (playOnAwake && !built) Play();
        }

        void OnDisable()
        {
            if (built) Stop();
        }
    }
}
