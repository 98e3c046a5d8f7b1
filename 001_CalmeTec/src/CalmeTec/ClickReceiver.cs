/*
 * Dispatches pointer input to the IClickHandler components on this object, ordered by
 * ClickHandlerPriority with the highest first. Each frame while the cursor is shown, a new
 * pointer-down goes to the handlers in order until one claims it, and hover is updated so that the
 * first handler over something blocks the rest.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

class ClickHandlerPriorityComparer : IComparer<IClickHandler>
{
    public int Compare( IClickHandler x, IClickHandler y )
    {
        // Descending order: a handler with priority 1 sorts before one with 0.
        return y.ClickHandlerPriority - x.ClickHandlerPriority;
    }
}

public class ClickReceiver : MonoBehaviour
{
    [SerializeField]
    private bool IgnoreClicksOnEventSystemGameObjects = true;
    [SerializeField]
    private bool UpdatePrimaryPointerWhilePointerStationary = true;
    [SerializeField]
    private float PointerMoveThreshold = 1.5f;

    List<IClickHandler> ClickHandlers = new List<IClickHandler>();
    Pointer PrimaryPointer;
    private Vector2 LastPrimaryPointerPosition = Vector2.zero;

    private void Awake()
    {
        foreach (IClickHandler handler in GetComponents<IClickHandler>())
            AddClickHandler( handler );
        PrimaryPointer = new Pointer();
    }

    private void Update()
    {
        // don't need to update click handlers if the cursor is not displayed
        if (!CursorManager.CursorEnabled)
            return;

        Pointer pointerDown = Pointer.CreateOnPointerDown();
        if (pointerDown != null)
            OnPointerDown( pointerDown );

        // execute logic constantly for primary pointer
        bool forceUpdateIsOver = false;
        // Only movement beyond the threshold refreshes the stored position. With 1.5, a move from
        // (0,0) to (1,1), about 1.41, does not count, while a move to (2,0) does.
        if (Vector2.Distance( PrimaryPointer.position, LastPrimaryPointerPosition ) > PointerMoveThreshold)
        {
            forceUpdateIsOver = true;
            LastPrimaryPointerPosition = PrimaryPointer.position;
        }

        UpdatePrimaryPointerOver( UpdatePrimaryPointerWhilePointerStationary || forceUpdateIsOver );
    }

    public void UpdatePrimaryPointerOver() =>
        UpdatePrimaryPointerOver( true );

    private void UpdatePrimaryPointerOver( bool isUpdatingPrimaryPointerOver )
    {
        // Being over an EventSystem object blocks every handler from the start. Otherwise the
        // first handler reporting a hover blocks all later ones, which are cleared.
        bool handlerRaycastBlock = PrimaryPointer.IsOverEventSystemGameObject();
        foreach (IClickHandler handler in ClickHandlers)
        {
            if (handlerRaycastBlock)
            {
                handler.ClearPrimaryPointerOver();
                continue;
            }

            if (isUpdatingPrimaryPointerOver && handler.UpdatePrimaryPointerOver( PrimaryPointer ))
                handlerRaycastBlock = true;
        }
    }

    public void ClearPrimaryPointerOver()
    {
        foreach (IClickHandler handler in ClickHandlers)
            handler.ClearPrimaryPointerOver();
    }

    public bool OnPointerDown( Pointer pointerDown )
    {
        // A press taken by an EventSystem object is reported as handled.
        if (IgnoreClicksOnEventSystemGameObjects && pointerDown.IsOverEventSystemGameObject())
            return true;
        
        foreach (IClickHandler handler in ClickHandlers)
        {
            if (handler.OnPointerDown( pointerDown ))
                return true;
        }

        return false;
    }

    public void AddClickHandler( IClickHandler handler )
    {
        if (ClickHandlers.Contains( handler ))
            return;
        ClickHandlers.Add( handler );
        // The list is re-sorted on every add. List.Sort is not stable, so handlers of equal
        // priority may not keep their add order.
        ClickHandlers.Sort( new ClickHandlerPriorityComparer() );
    }

    public void RemoveClickHandler( IClickHandler handler )
    {
        ClickHandlers.Remove( handler );
    }
}

}
