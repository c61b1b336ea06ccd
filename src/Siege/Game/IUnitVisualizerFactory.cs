namespace Dalvodor.Siege.Game
{
    public interface IUnitVisualizerFactory
    {
        IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex);
        IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit);
        /// <summary>
        /// Loads a unit's visual resources ahead of its first spawn.
        /// </summary>
        void LoadUnitResources(int unitIdentifier);
    }
}
