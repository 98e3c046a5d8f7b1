/*
 * Lets keyboard keys and Rewired input buttons click the UI Button that is currently selected by
 * invoking its onClick event. Awake starts a coroutine that stores Rewired player 0 once Rewired
 * is ready. Until then Player stays null, so only the key list can fire. Each frame nothing
 * happens unless the condition passes. At most one click fires per frame: the first key or button
 * found pressed ends the check, and keys are checked before input buttons.
 */
using System.Collections;
using System.Collections.Generic;
using CalmeTec;
using NaughtyAttributes;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PressUIButtonsWithKeys : MonoBehaviour
{
    // ------------------------ Serialized fields ------------------------

    [ReorderableList]
    [SerializeField] List<string> InputButtons;

    [ReorderableList]
    [SerializeField] List<KeyCode> Keys;

    [SerializeField] BooleanCondition Condition;

    Player Player;


    // --------------------------- MonoBehaviour Methods ---------------------------


    // Called when the script instance is being loaded.
    private void Awake()
    {
        StartCoroutine(InitPlayerWhenRewiredReady());
    }

    // Waits for the Rewired library to be ready before initializing the Player.
    IEnumerator InitPlayerWhenRewiredReady()
    {
        while (!ReInput.isReady)
        {
            yield return null;
        }

        Player = ReInput.players.GetPlayer(0);
    }

    // Called once per frame to check for input and simulate UI button clicks based on specified keys and input buttons.
    private void Update()
    {
        // The condition is checked before any input, so when it is false every press made this
        // frame is ignored.
        if(!BooleanCondition.Evaluate(Condition))
        {
            return;
        }

        if (Keys != null)
        {
            foreach (KeyCode key in Keys)
            {
                if (Input.GetKeyDown(key))
                {
                    GameObject go = EventSystem.current?.currentSelectedGameObject;
                    if (go == null)
                    {
                        // This returns instead of continuing, so a press with nothing selected
                        // still ends the frame's check and the input buttons are not examined.
                        return;
                    }

                    Button button = go.GetComponent<Button>();
                    if (button == null)
                    {
                        return;
                    }

                    button.onClick?.Invoke();
                    return;
                }
            }
        }

        if (InputButtons != null)
        {
            foreach (string buttonName in InputButtons)
            {
                // Player is null until Rewired finishes initializing, so these buttons are ignored
                // on those frames.
                if (Player != null && Player.GetButtonDown(buttonName))
                {
                    GameObject go = EventSystem.current?.currentSelectedGameObject;
                    if (go == null)
                    {
                        return;
                    }

                    Button button = go.GetComponent<Button>();
                    if (button == null)
                    {
                        return;
                    }

                    button.onClick?.Invoke();
                    return;
                }
            }
        }
    }
}
