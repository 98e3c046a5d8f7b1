// Stand-in for Unity's UI host hooks (engine not available here): lets the host print what the player would see.
using System;

namespace UnityEngine.UI
{
    public static class UIHostEvents
    {
        // Raised by Text and TMP_Text when their text changes.
        public static event Action<Component, string> TextChanged;
        // Raised by EventSystem when its selection changes (argument: the new selection, may be null).
        public static event Action<GameObject> SelectionChanged;

        // Text's and TMP_Text's text setter: null reads as "", and TextChanged is raised only on a change.
        internal static void SetText(Component c, ref string text, string value)
        {
            string v = value ?? "";
            if (v == text) return;
            text = v;
            TextChanged?.Invoke(c, v);
        }
        internal static void RaiseSelectionChanged(GameObject go) => SelectionChanged?.Invoke(go);
    }
}

// Imported by the project but nothing in it is used; a type keeps the namespace in the assembly.
namespace UnityEngine.UIElements
{
    internal static class NamespacePlaceholder { }
}
