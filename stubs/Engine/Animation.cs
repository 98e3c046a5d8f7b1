// Stand-in for Unity's UnityEngine.Animator and its parameter types (no state machine: parameters are kept).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name { get; set; }
        public int nameHash => Animator.StringToHash(name);
        public AnimatorControllerParameterType type { get; set; }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public class RuntimeAnimatorController : Object { }

    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class Animator : Behaviour
    {
        sealed class Param { public AnimatorControllerParameter Info; public float F; public int I; public bool B; }

        readonly Dictionary<int, Param> byHash = new Dictionary<int, Param>();
        readonly List<AnimatorControllerParameter> order = new List<AnimatorControllerParameter>();

        // Host/test view: names of triggers set, in order (a trigger stays set until ResetTrigger, as nothing consumes it).
        public readonly List<string> HostTriggers = new List<string>();

        public float speed { get; set; } = 1f;
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorControllerParameter[] parameters => order.ToArray();
        public int parameterCount => order.Count;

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
        public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
        public void ResetTrigger(int id) { var p = Find(id, AnimatorControllerParameterType.Trigger); if (p != null) p.B = false; }

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) { var p = Find(id, AnimatorControllerParameterType.Bool); if (p != null) p.B = value; }
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => Find(id, AnimatorControllerParameterType.Bool)?.B ?? false;

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) { var p = Find(id, AnimatorControllerParameterType.Float); if (p != null) p.F = value; }
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => Find(id, AnimatorControllerParameterType.Float)?.F ?? 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) { var p = Find(id, AnimatorControllerParameterType.Int); if (p != null) p.I = value; }
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => Find(id, AnimatorControllerParameterType.Int)?.I ?? 0;
    }
}
