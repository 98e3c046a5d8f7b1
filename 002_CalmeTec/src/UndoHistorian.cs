namespace CalmeTec
{
    internal static class UndoHistorian
    {
        /// <summary>
        /// The earlier state an UndoAnimatable is handed when a change is undone.
        /// </summary>
        internal class HistoryStateAccess
        {
        }
    }
}
