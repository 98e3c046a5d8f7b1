/*
 * Shows a window when started normally and, with WaitForClosing, stays incomplete until the window
 * is inactive in the hierarchy. When started during a skip or with no window, it shows nothing and
 * completes at once.
 */
using UnityEngine;

namespace CalmeTec
{
public class ShowWindowAction : SequenceableAction, SequenceItem
{
    private readonly UIWindow Window;
    private readonly bool WaitForClosing;

    private bool IsStarted;
    private bool IsWaitingForWindow;

    public ShowWindowAction( UIWindow window, bool waitForClosing )
    {
        Window = window;
        WaitForClosing = waitForClosing;
    }

    public bool IsComplete =>
        IsStarted && (!IsWaitingForWindow || !Window.gameObject.activeInHierarchy);

    public bool SkipToEnd()
        => true;

    public void StartAction( bool calledAtSkip )
    {
        if (!calledAtSkip && Window != null)
        {
            Window.gameObject.SetActive( true );
            if (WaitForClosing)
                IsWaitingForWindow = true;
        }

        IsStarted = true;
    }
}

}
