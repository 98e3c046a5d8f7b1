/*
 * Turns pointer input into clicks and hover events on colliders in the UI layer that carry an
 * IUIRayClickable, as seen through a camera. A pointer-down either clicks the target at once or,
 * for targets that click on release, records the pointer, and Update then clicks only if the
 * pointer is released over that same target. Hover tracks one current target and sends
 * out-then-over calls when it changes. Each entry point returns true when it found a target, which
 * the click receiver uses to stop lower-priority handlers.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CalmeTec
{

public class CameraClickHandler : MonoBehaviour, IClickHandler
{
    [SerializeField]
    private Camera Cam;
    [SerializeField]
    private float MaxRaycastDistance = 1000f;
    
    /// <summary>
    /// A held pointer and the target it went down on, kept until release.
    /// </summary>
    private class ActivePointer
    {
        public Pointer Pointer;
        public IUIRayClickable PossiblePointerUpClickable;
    }

    List<ActivePointer> ActivePointers = new List<ActivePointer>();
    private IUIRayClickable PointerCurrentlyOver;

    /// <summary>
    /// The receiver sorts its handlers by this value, highest first.
    /// </summary>
    public int ClickHandlerPriority => 1;

    private void Awake()
    {
        if (Cam == null)
            Cam = GetComponent<Camera>();
        if (Cam == null)
            Cam = Camera.main;
    }

    private void Update()
    {
        // This could be better done as an event subscription
        // Find any pointers that are being held down that are being updated
        int i = 0;
        // The index only advances when nothing is removed, since RemoveAt shifts the next entry
        // into slot i.
        while (i < ActivePointers.Count)
        {
            ActivePointer activePointer = ActivePointers[ i ];
            // If the pointer is not held down, then first check to see if it is still over the clickable again
            // if so then call onclick
            // remove from active pointers list in either case
            if (!activePointer.Pointer.IsDown())
            {
                IUIRayClickable possibleTarget = FindClickTarget( activePointer.Pointer );
                // A release over a different target, or over nothing, drops the pointer without a
                // click.
                if (possibleTarget != null && possibleTarget == activePointer.PossiblePointerUpClickable)
                    possibleTarget.OnClick( activePointer.Pointer, null, this );
                ActivePointers.RemoveAt( i );
            }
            else
            {
                i++;
            }
        }
    }

    public bool OnPointerDown( Pointer pointerDown )
    {
        IUIRayClickable target = FindClickTarget( pointerDown );
        if (target != null)
        {
            if (target.ClickOnPointerDown)
            {
                target.OnClick( pointerDown, null, this );
            }
            else
            {
                ActivePointer activePointer = new ActivePointer();
                activePointer.Pointer = pointerDown;
                activePointer.PossiblePointerUpClickable = target;
                ActivePointers.Add( activePointer );
            }
            return true;
        }

        return false;
    }

    public bool UpdatePrimaryPointerOver( Pointer pointer )
    {
        IUIRayClickable pointerOverClickable = FindClickTarget( pointer );
        if (pointerOverClickable != null)
        {
            // Out is sent to the old target before over is sent to the new one; staying over the
            // same target sends nothing.
            if (pointerOverClickable != PointerCurrentlyOver)
            {
                if (PointerCurrentlyOver != null)
                    PointerCurrentlyOver.OnPrimaryPointerOut();
                PointerCurrentlyOver = pointerOverClickable;
                PointerCurrentlyOver.OnPrimaryPointerOver( pointer );
            }

            return true;
        }
        else
        {
            ClearPrimaryPointerOver();
        }

        return false;
    }

    public void ClearPrimaryPointerOver()
    {
        if (PointerCurrentlyOver != null)
        {
            PointerCurrentlyOver.OnPrimaryPointerOut();
            PointerCurrentlyOver = null;
        }
    }

    public bool TriggerClick( Pointer pointer, object clickMetadata = null )
    {
        IUIRayClickable target = FindClickTarget( pointer );
        if (target != null)
        {
            target.OnClick( pointer, clickMetadata, this );
            return true;
        }

        return false;
    }

    public virtual bool IsPointerOverClickableObject( Pointer pointer )
    {
        // Physics.Raycast reports only the nearest UI-layer hit within MaxRaycastDistance, so a
        // clickable behind another collider there is not found.
        if (Physics.Raycast( pointer.GetRay( Cam ), out RaycastHit hit, MaxRaycastDistance, 1 << LayerMask.NameToLayer( "UI" ) ))
        {
            if (hit.collider.GetComponent<IUIRayClickable>() != null)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Chooses the highest ClickPriority among all hits. Within equal priority the nearest hit
    /// wins, and because the test is &lt;=, a later hit at the same distance replaces an earlier
    /// one. With A at priority 0, 2 units away, and B at priority 1, 5 units away, B is chosen.
    /// Returns null when no hit carries a clickable.
    /// </summary>
    public virtual IUIRayClickable FindClickTarget( Pointer pointer )
    {
        RaycastHit[] hits = Physics.RaycastAll( pointer.GetRay( Cam ), MaxRaycastDistance, 1 << LayerMask.NameToLayer( "UI" ) );

        IUIRayClickable target = null;
        float closestHitDistance = MaxRaycastDistance;
        
        foreach (RaycastHit hit in hits)
        {
            IUIRayClickable clickable = hit.collider.GetComponent<IUIRayClickable>();
            if (clickable != null)
            {
                if (target == null || clickable.ClickPriority > target.ClickPriority
                    || (clickable.ClickPriority == target.ClickPriority && hit.distance <= closestHitDistance))
                {
                    target = clickable;
                    closestHitDistance = hit.distance;
                }
            }
        }

        return target;
    }
}

}
