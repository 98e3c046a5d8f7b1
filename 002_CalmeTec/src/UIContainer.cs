/*
 * Drives a UI hierarchy by child GameObject names. Text is read or written on the first matching
 * child, inactive children included. Buttons get listeners from a dictionary keyed by name.
 * TextMeshPro texts are searched before legacy UI Text, so a TMP match wins when both share a
 * name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CalmeTec
{
    public class UIContainer : MonoBehaviour 
    {
        public string GetText(string objName)
        {
            foreach(var txt in GetComponentsInChildren<TMP_Text>(true))
            {
                if(txt.gameObject.name == objName)
                {
                    return txt.text;
                }
            }
            foreach(var txt in GetComponentsInChildren<Text>(true))
            {
                if(txt.gameObject.name == objName)
                {
                    return txt.text;
                }
            }
            // An empty string is also what an existing but empty text gives, so callers cannot
            // tell the two cases apart.
            return "";
        }

        public void SetText(string objName, string text)
        {
            foreach(var txt in GetComponentsInChildren<TMP_Text>(true))
            {
                if(txt.gameObject.name == objName)
                {
                    txt.text = text;
                    return;
                }
            }
            // When no text matches the name, SetText changes nothing.
            foreach(var txt in GetComponentsInChildren<Text>(true))
            {
                if(txt.gameObject.name == objName)
                {
                    txt.text = text;
                    return;
                }
            }
        }

        public void AddButtonActions(Dictionary<string, UnityAction> buttonActions)
        {
            foreach (var button in GetComponentsInChildren<Button>(true)) 
            {
                // Each call adds listeners on top of any already present. Buttons whose names are
                // not in the dictionary are left unchanged.
                if(buttonActions.ContainsKey(button.name)) 
                {
                    button.onClick.AddListener(buttonActions[button.name]);
                }
            }
        }
    }
}
