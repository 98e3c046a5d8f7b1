using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Runs a UnityEvent one frame after this UI element is selected.
/// </summary>
public class ActionOnSelect : MonoBehaviour, ISelectHandler
{
    // ------------------------ Serialized fields ------------------------
    // The action should be invoked when something in the scene has selected this element.
    [SerializeField] UnityEvent Action;

    // Whether the event should be invoked next frame.
    // This is done to give time for other elements to disable BEFORE the event invokes.
    bool InvokeScheduled;


    // --------------------------- ISelectHandler Methods ---------------------------

    // Called by the Unity engine on UI elements to schedule the event invocation for next frame.
    public void OnSelect(BaseEventData eventData)
    {
        // Several selections in one frame collapse into a single invocation.
        InvokeScheduled = true;
    }



    // --------------------------- MonoBehaviour Methods ---------------------------


    // Called once per frame.
    void Update()
    {
        // Update runs only while the component is enabled, so a pending invocation waits until it
        // is re-enabled.
        if(InvokeScheduled)
        {
            Action?.Invoke();
            InvokeScheduled = false;
        }
    }
}
