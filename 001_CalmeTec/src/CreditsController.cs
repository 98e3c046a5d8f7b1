/*
 * Lets the player scroll the credits with the vertical UI axis once the scene stack and input are
 * ready. Start launches a coroutine that waits for the scene stack, shows a black backdrop when no
 * title screen scene sits underneath, then waits for input and fetches player 0. Update stays idle
 * until that player exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CalmeTec;
using Rewired;

public class CreditsController : MonoBehaviour
{
    private Player Player;

    [SerializeField]
    private ScrollRect Scroller;
    [SerializeField]
    private Graphic BlackBG;

    private void Start()
    {
        StartCoroutine(StartOnSceneStackInit());
    }

    private IEnumerator StartOnSceneStackInit()
    {
        while(CalmeTec.SceneStack.Instance == null)
        {
            yield return null;
        }

        // Without the title screen loaded behind the credits, the black background is switched on.
        if(!SceneStack.Instance.HasSceneWithName("TitleScreen"))
        {
            BlackBG?.gameObject.SetActive(true);
        }

        while (!ReInput.isReady)
        {
            yield return null;
        }

        Player = ReInput.players.GetPlayer(0);
    }

    private void Update()
    {
        // The player is set once the scene stack and input are ready.
        if (Player == null)
        {
            return;
        }

        var verticalAxis = Player.GetAxis("UIVertical");
        if (Scroller != null)
        {
            // Full axis input moves half the scroll range per second; at 60 fps an axis of 1 adds
            // about 0.0083 each frame.
            Scroller.verticalNormalizedPosition += verticalAxis * Time.deltaTime * 0.5f;

            // Deliberate input above a 0.1 dead zone pauses the auto scroller so the two scrolling
            // sources do not fight.
            if(Scroller.GetComponent<ScrollRectAutoScroller>() != null && Mathf.Abs(verticalAxis) > 0.1f)
            {
                Scroller.GetComponent<ScrollRectAutoScroller>().PauseOnScriptScroll();
            }
        }
    }
}
