namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// A spell visual that also marks the towers and castles the spell touches.
    /// </summary>
    public interface IBuildingSpellVisualizer : ISpellVisualizer
    {
        void InitializeBuildingEffect(Unit building);
        void RemoveBuildingEffect();
    }
}
