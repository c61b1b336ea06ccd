namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// The game's own rune rules, which RuneFactory calls.
    /// </summary>
    public interface IGameRuneImplementation
    {
        void InitializeForRune(GameSimulationContext context, int playerIndex, int runeId, int runeLevel);
        /// <summary>
        /// Returns true when the rune took effect.
        /// </summary>
        bool ActivateRune(GameSimulationContext context, int playerIndex, int runeId, int runeLevel);
    }
}
