// Stand-in for the TextMesh Pro plugin's TMPro text and dropdown components (plugin not available here).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";

        public float fontSize { get; set; } = 36f;

        public virtual string text
        {
            get => m_Text;
            set => UIHostEvents.SetText(this, ref m_Text, value);
        }

        public void SetText(string sourceText) => text = sourceText;

        // No font here: a rough size of half the font size per character and 1.2 font sizes per line.
        public Vector2 GetPreferredValues()
        {
            string[] lines = m_Text.Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
            return new Vector2(longest * fontSize * 0.5f, m_Text.Length == 0 ? 0f : lines.Length * fontSize * 1.2f);
        }

        public Bounds textBounds
        {
            get
            {
                Vector2 size = GetPreferredValues();
                return new Bounds { size = new Vector3(size.x, size.y, 0f) };
            }
        }

        /// <summary>
        /// Does nothing here; in TMP it regenerates the mesh and text layout data.
        /// </summary>
        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;

        public TMP_Text captionText { get; set; }
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        public int value
        {
            get => m_Value;
            set => Set(value, true);
        }

        private void Set(int input, bool sendCallback)
        {
            // With no options the value falls to 0 and is announced; TMP_Dropdown then leaves
            // value unchanged.
            int v = options.Count == 0 ? 0 : Mathf.Clamp(input, 0, options.Count - 1);
            if (v == m_Value) return;
            m_Value = v;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(v);
        }

        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < options.Count ? options[m_Value].text : "";
        }
    }
}
