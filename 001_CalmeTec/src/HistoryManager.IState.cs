public partial class HistoryManager
{
    /// <summary>
    /// A snapshot the history can store and hand back; LevelState is the one kind in use.
    /// </summary>
    public interface IState
    {
    }
}
