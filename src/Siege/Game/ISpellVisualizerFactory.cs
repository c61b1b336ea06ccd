/*
 * Makes the visual for a spell from its card's identifier.
 */
namespace Dalvodor.Siege.Game
{
    public interface ISpellVisualizerFactory
    {
        ISpellVisualizer CreateVisualizer(int cardIdentifier, Spell spell);
    }
}
