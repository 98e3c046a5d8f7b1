using CalmeTec;
using UnityEngine;

/// <summary>
/// Returns true if neither the pause menu nor the level end menu is active, or while a menu transition is in progress
/// </summary>
[RequireComponent(typeof(LevelUIController))]
[DisallowMultipleComponent]
public class LevelUIMenuClosedCondition : BooleanCondition
{
    /// <summary>
    /// True during a transition as well, so a menu still easing in or out counts as closed.
    /// </summary>
    protected override bool EvaluateCondition()
    {
        LevelUIController uiController = GetComponent<LevelUIController>();
        return (uiController.PauseMenuActive == false && uiController.LevelEndMenuActive == false) || uiController.MenuTransitionInProgress;
    }
}
