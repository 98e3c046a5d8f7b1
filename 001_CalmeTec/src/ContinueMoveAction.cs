/// <summary>
/// A sequence step that calls TryContinueMove on the controller unless it was started during a
/// skip, then marks itself complete at once; SkipToEnd always returns true.
/// </summary>
public class ContinueMoveAction : CalmeTec.SequenceableAction, CalmeTec.SequenceItem
{
    LevelPlayerController Controller;

    public ContinueMoveAction(LevelPlayerController controller)
    {
        Controller = controller;
    }

    public bool IsComplete { get; private set; }

    public bool SkipToEnd()
    {
        return true;
    }

    public void StartAction(bool calledAtSkip)
    {
        if (!calledAtSkip)
            Controller.TryContinueMove();
        IsComplete = true;
    }
}
