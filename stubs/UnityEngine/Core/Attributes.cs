// Stand-in for Unity's and NaughtyAttributes' inspector/serialization attributes (engine not available here); they carry data only.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class TooltipAttribute : PropertyAttribute { public readonly string tooltip; public TooltipAttribute(string tooltip) { this.tooltip = tooltip; } }
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        /// <summary>
        /// No three-type constructor as Unity has, so m_Type2 stays null.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
        public string fileName { get; set; }
        public int order { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// oldName is dropped; Unity's attribute keeps it readable as oldName.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}

namespace NaughtyAttributes
{
    public enum EButtonEnableMode { Always, Editor, Playmode }

    [AttributeUsage(AttributeTargets.Field)] public class ReorderableListAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
    public class ShowIfAttribute : Attribute { public ShowIfAttribute(string condition) { } }
    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
        public ButtonAttribute(string text = null, EButtonEnableMode enabledMode = EButtonEnableMode.Always) { }
    }
    [AttributeUsage(AttributeTargets.Field)]
    public class DropdownAttribute : Attribute { public DropdownAttribute(string valuesName) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class SliderAttribute : Attribute
    {
        public SliderAttribute(int minValue, int maxValue) { }
    }

    public class DropdownList<T> : IEnumerable<KeyValuePair<string, object>>
    {
        readonly List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
        public void Add(string displayName, T value) { values.Add(new KeyValuePair<string, object>(displayName, value)); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
