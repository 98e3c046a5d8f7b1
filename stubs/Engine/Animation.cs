// Stand-in for Unity's UnityEngine.Animator and its parameter types (no state machine: parameters are kept).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public class Animator : Behaviour
    {
        sealed class Param { public AnimatorControllerParameter Info; public float F; public int I; public bool B; }

        readonly Dictionary<int, Param> byHash = new Dictionary<int, Param>();
        readonly List<AnimatorControllerParameter> order = new List<AnimatorControllerParameter>();

        // Host/test view: names of triggers set, in order (a trigger stays set, as nothing consumes it).
        public readonly List<string> HostTriggers = new List<string>();

        public AnimatorControllerParameter[] parameters => order.ToArray();

        // Stable FNV-1a hash of the name.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint h = 2166136261;
                foreach (char c in name ?? "") { h ^= c; h *= 16777619; }
                return (int)h;
            }
        }

        // Stub-only: declares a parameter, as the controller asset would.
        public void AddParameter(string name, AnimatorControllerParameterType type)
        {
            int hash = StringToHash(name);
            if (byHash.ContainsKey(hash)) return;
            var info = new AnimatorControllerParameter { name = name, type = type };
            byHash[hash] = new Param { Info = info };
            order.Add(info);
        }

        Param Find(int hash, AnimatorControllerParameterType type)
        {
            // A name that was never declared, or one declared with another type, is dropped
            // silently here, where Unity logs a warning. A Bool lookup also accepts a Trigger
            // parameter.
            return byHash.TryGetValue(hash, out var p) && (p.Info.type == type || (type == AnimatorControllerParameterType.Bool && p.Info.type == AnimatorControllerParameterType.Trigger)) ? p : null;
        }

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id)
        {
            var p = Find(id, AnimatorControllerParameterType.Trigger);
            if (p == null) return;
            p.B = true;
            HostTriggers.Add(p.Info.name);
        }

        public void SetBool(int id, bool value) { var p = Find(id, AnimatorControllerParameterType.Bool); if (p != null) p.B = value; }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) { var p = Find(id, AnimatorControllerParameterType.Float); if (p != null) p.F = value; }

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) { var p = Find(id, AnimatorControllerParameterType.Int); if (p != null) p.I = value; }

        // Host/test view: a float or int parameter's value (0 when not declared).
        public float HostValue(string name) => byHash.TryGetValue(StringToHash(name), out var p) ? (p.Info.type == AnimatorControllerParameterType.Int ? p.I : p.F) : 0f;
    }
}
