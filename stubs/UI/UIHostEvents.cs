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

        internal static void RaiseTextChanged(Component c, string text) => TextChanged?.Invoke(c, text);
        internal static void RaiseSelectionChanged(GameObject go) => SelectionChanged?.Invoke(go);
    }
}

// Imported by the project but nothing in it is used; a type keeps the namespace in the assembly.
namespace UnityEngine.UIElements
{
    internal static class NamespacePlaceholder { }
}
