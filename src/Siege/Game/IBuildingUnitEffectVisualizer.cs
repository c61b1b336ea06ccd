namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// An effect visual shown on a tower or castle.
    /// </summary>
    public interface IBuildingUnitEffectVisualizer
    {
        void InitializeBuildingEffect(Unit building);
        void RemoveBuildingEffect();
    }
}
