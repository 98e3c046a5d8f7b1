namespace CalmeTec
{
    /// <summary>
    /// Fetches a Rewired player once Rewired is ready, and caches it.
    /// </summary>
    public struct LazyInitRewiredPlayer
    {
        private Rewired.Player Player;

        /// <summary>
        /// Returns null until Rewired is ready. After the first lookup the player is cached, and
        /// later calls return it whatever id they pass.
        /// </summary>
        public Rewired.Player Get(int playerId = 0)
        {
            if(!Rewired.ReInput.isReady)
            {
                return null;
            }

            if(Player == null)
            {
                Player = Rewired.ReInput.players.GetPlayer(playerId);
            }

            return Player;
        }
    }
}
